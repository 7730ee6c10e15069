namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Marks a control as a viewer of this library. Nothing is called through it.
    /// </summary>
    public interface IZalmelinVMS
    {
    }
}
