namespace Zalmelin.Security.CCVMS.UserInterface
{
    /// <summary>
    /// Side of a DockableSplitPanel that holds its fixed panel.
    /// </summary>
    public enum PanelDockMode
    {
        Left,
        Top,
        Right,
        Bottom,
    }

    /// <summary>
    /// Edge an unpinned advanced options panel is docked to.
    /// </summary>
    public enum DockDirection
    {
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>
    /// Side of the advanced options toolbar a button is added to.
    /// </summary>
    public enum ButtonDockStyle
    {
        Left,
        Right,
    }

    /// <summary>
    /// The part of the date and time currently being selected.
    /// </summary>
    public enum VMSDateSelectionMode
    {
        DayMonthYear,
        Hour,
        Minute,
        Second,
    }

    /// <summary>
    /// Dial shown by the time picker: 24 hours, or 60 minutes/seconds.
    /// </summary>
    public enum VmsTimePickerMode
    {
        Hour,
        Minute,
        Second,
    }

    /// <summary>
    /// Whether a preset is sent to the SDK by its name or by its stored data.
    /// </summary>
    public enum VMSPresetTransmitType
    {
        Name,
        Value,
    }
}
