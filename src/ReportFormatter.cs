using System.Windows.Forms;
using ADCRLib;
using EllaVanLib;
using EllaVanLib.DataBase.AD;

/// <summary>
/// Runs report generation inside a progress window.
/// </summary>
static class ReportFormatter
{
    /// <summary>
    /// Shortcut that runs with both modes set to 1.
    /// </summary>
    internal static string GenerateReport(ChangeReportGenerator    generator,
                                          string            firstArgument,
                                          string            secondArgument,
                                          string            thirdArgument,
                                          string            fourthArgument,
                                          string            fifthArgument,
                                          ref string              result,
                                          string            extraArgument,
                                          ref EllaVanLib.DataBase.AD.ADChanges  changes,
                                          ref string              errorText,
                                          bool              flag)
    {
        return ReportFormatter.GenerateReportWithProgress(generator,
                                                          1,
                                                          1,
                                                          firstArgument,
                                                          secondArgument,
                                                          thirdArgument,
                                                          fourthArgument,
                                                          fifthArgument,
                                                          ref result,
                                                          extraArgument,
                                                          ref changes,
                                                          ref errorText,
                                                          flag);
    }

    /// <summary>
    /// Hooks the progress form to the generator, then runs the task through progressForm.Do. The
    /// three ref values are copied back from the task only after Do returns, so they are not
    /// updated while it runs. The third, fourth and fifth arguments are accepted but empty strings
    /// are passed in their place.
    /// </summary>
    internal static string GenerateReportWithProgress(ChangeReportGenerator     generator,
                                                      int               firstMode,
                                                      int               secondMode,
                                                      string            firstArgument,
                                                      string            secondArgument,
                                                      string            thirdArgument,
                                                      string            fourthArgument,
                                                      string            fifthArgument,
                                                      ref string        result,
                                                      string            extraArgument,
                                                      ref ADChanges     changes,
                                                      ref string        errorText,
                                                      bool              flag)
    {
        EllaVanLib.ProgressBarF    progressForm = new EllaVanLib.ProgressBarF();
        generator.ProgressBar = progressForm;
        ReportGenerationTask    task = new ReportGenerationTask(progressForm,
                            generator,
                            firstMode,
                            secondMode,
                            firstArgument,
                            secondArgument,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            ref result,
                            extraArgument,
                            ref changes,
                            ref errorText,
                            flag);
        progressForm.Do(task);
        result = task.OutputPath;
        changes  = task.AdChanges;
        errorText  = task.GpReport;
        return task.GetReport();
    }
}
