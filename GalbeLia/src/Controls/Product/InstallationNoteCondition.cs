namespace GalbeLia.Controls.Product {
    /// <summary>
    /// InstallAndUpdate is first, so default-initialised fields hold this condition.
    /// </summary>
    public enum InstallationNoteCondition {
        InstallAndUpdate,
        InstallOnly,
        UpdateOnly
    }
}
