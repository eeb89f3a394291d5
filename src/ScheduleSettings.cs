/// <summary>
/// Plain holder of fourteen scheduling values, each read and written through a Get/Set method pair
/// with no validation. CopyFrom overwrites every field from another instance, so afterwards both
/// objects hold equal values while later setter calls on one leave the other unchanged.
/// </summary>
public sealed class ScheduleSettings
{
    private bool isSelected = false;
    private bool isVisible = false;
    private int retryCount = 0;
    /// <summary>
    /// Priority and interval start at -5 rather than 0. isActive is the only flag that starts true,
    /// and label starts empty, not null.
    /// </summary>
    private int priority = -5;
    private bool isPaused = false;
    private int attempts = 0;
    private int interval = -5;
    private bool isHidden = false;
    private bool isReadOnly = false;
    private int level = 0;
    private bool isLocked = false;
    private bool isActive = true;
    private bool isDirty = false;
    private string label = string.Empty;

    public ScheduleSettings()
    {
    }

    public int GetPriority() { return priority; }
    /// <summary>
    /// Setters accept any int, including negatives and zero; nothing here ties priority to
    /// interval, level or the counters.
    /// </summary>
    public void SetPriority(int value) { this.priority = value; }

    public int GetInterval() { return interval; }
    public void SetInterval(int value) { this.interval = value; }

    public string GetLabel() { return label; }
    public void SetLabel(string value) { this.label = value; }

    public bool GetIsDirty() { return isDirty; }
    public void SetIsDirty(bool value) { this.isDirty = value; }

    public bool GetIsActive() { return isActive; }
    public void SetIsActive(bool value) { this.isActive = value; }

    public bool GetIsLocked() { return isLocked; }
    public void SetIsLocked(bool value) { this.isLocked = value; }

    public int GetLevel() { return level; }
    public void SetLevel(int value) { this.level = value; }

    public bool GetIsReadOnly() { return isReadOnly; }
    public void SetIsReadOnly(bool value) { this.isReadOnly = value; }

    public bool GetIsHidden() { return isHidden; }
    public void SetIsHidden(bool value) { this.isHidden = value; }

    public int GetAttempts() { return attempts; }
    public void SetAttempts(int value) { this.attempts = value; }

    public bool GetIsPaused() { return isPaused; }
    public void SetIsPaused(bool value) { this.isPaused = value; }

    public int GetRetryCount() { return retryCount; }
    public void SetRetryCount(int value) { this.retryCount = value; }

    public bool GetIsVisible() { return isVisible; }
    public void SetIsVisible(bool value) { this.isVisible = value; }

    public bool GetIsSelected() { return isSelected; }
    public void SetIsSelected(bool value) { this.isSelected = value; }

    /// <summary>
    /// Copies all fourteen fields, the label string by reference. A null argument throws
    /// NullReferenceException at the first read.
    /// </summary>
    public void CopyFrom(ScheduleSettings task)
    {
        priority = task.GetPriority();
        // Reads the private field directly, which C# allows between instances of the same class;
        // the value is the same one GetInterval returns.
        interval = task.interval;
        isSelected = task.GetIsSelected();
        isVisible = task.GetIsVisible();
        retryCount = task.GetRetryCount();
        isPaused = task.GetIsPaused();
        attempts = task.GetAttempts();
        isHidden = task.GetIsHidden();
        isReadOnly = task.GetIsReadOnly();
        level = task.GetLevel();
        isLocked = task.GetIsLocked();
        isActive = task.GetIsActive();
        isDirty = task.GetIsDirty();
        label = task.GetLabel();
    }

}
