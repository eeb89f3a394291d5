/*
 * Runs a ReportGenerationTask, given an old and a new snapshot string, under an EllaVanLib
 * progress form and returns the report text the task produces. GenerateReport is the one-step
 * entry and forwards to GenerateReportWithProgress. That method attaches the form to the
 * generator, builds the task from the caller's arguments and runs it through the form's Do. After
 * Do returns, it reads the output path, the AD changes and the GP report from the task into the
 * caller's ref parameters.
 */
using System.Windows.Forms;
using ADCRLib;
using EllaVanLib;
using EllaVanLib.DataBase.AD;

/// <summary>
/// Stateless helpers. Both methods return the text from the task's GetReport and hand further
/// results out through the same three ref parameters.
/// </summary>
static class ReportFormatter
{
    /// <summary>
    /// Shortcut that runs as step 1 of 1.
    /// </summary>
    internal static string GenerateReport(ChangeReportGenerator    generator,
                                          string            oldSnapshot,
                                          string            newSnapshot,
                                          string            dataFilePath,
                                          string            errorText,
                                          string            gpErrorText,
                                          ref string              outputPath,
                                          string            domainName,
                                          ref EllaVanLib.DataBase.AD.ADChanges  changes,
                                          ref string              gpReport,
                                          bool              isManual)
    {
        // Fixes currentStep and stepCount at 1, so the task is told it is step 1 of 1; every other
        // argument, including the three refs, is passed straight through.
        return ReportFormatter.GenerateReportWithProgress(generator,
                                                          1,
                                                          1,
                                                          oldSnapshot,
                                                          newSnapshot,
                                                          dataFilePath,
                                                          errorText,
                                                          gpErrorText,
                                                          ref outputPath,
                                                          domainName,
                                                          ref changes,
                                                          ref gpReport,
                                                          isManual);
    }

    /// <summary>
    /// Hooks the progress form to the generator, then runs the task through progressForm.Do. The
    /// three ref values are copied back from the task only after Do returns, so they are not
    /// updated while it runs. dataFilePath, errorText and gpErrorText are accepted but empty strings
    /// are passed in their place.
    /// </summary>
    internal static string GenerateReportWithProgress(ChangeReportGenerator     generator,
                                                      int               currentStep,
                                                      int               stepCount,
                                                      string            oldSnapshot,
                                                      string            newSnapshot,
                                                      string            dataFilePath,
                                                      string            errorText,
                                                      string            gpErrorText,
                                                      ref string        outputPath,
                                                      string            domainName,
                                                      ref ADChanges     changes,
                                                      ref string        gpReport,
                                                      bool              isManual)
    {
        EllaVanLib.ProgressBarF    progressForm = new EllaVanLib.ProgressBarF();
        // Set before the task is built, so the generator and the task share this one form while Do
        // runs.
        generator.ProgressBar = progressForm;
        // The ref arguments give the task the caller's starting values; the task exposes its
        // results through OutputPath, AdChanges and GpReport.
        ReportGenerationTask    task = new ReportGenerationTask(progressForm,
                            generator,
                            currentStep,
                            stepCount,
                            oldSnapshot,
                            newSnapshot,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            ref outputPath,
                            domainName,
                            ref changes,
                            ref gpReport,
                            isManual);
        progressForm.Do(task);
        outputPath = task.OutputPath;
        changes  = task.AdChanges;
        gpReport  = task.GpReport;
        // The returned text comes from the same finished task whose values were just copied into
        // the ref parameters.
        return task.GetReport();
    }
}
