public partial class InAppBuilderVC
{
    /// <summary>
    /// Values for InAppBuilderVC.Case. TOPBAR fills the window with one builder item.
    /// </summary>
    public enum StateIndex
    {
        TOPBAR = 1
    }
}
