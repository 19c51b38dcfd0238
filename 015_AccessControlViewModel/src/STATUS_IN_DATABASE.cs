namespace AccessControlViewModel
{
    /// <summary>Where a user read from a terminal stands against the database (CommonUserProperties.StatusInDataBase).</summary>
    public enum STATUS_IN_DATABASE
    {
        New_In_DB = 0,
        Found_In_DB = 1,
        New_But_Diff = 3
    }
}
