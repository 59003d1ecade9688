namespace ReUnlocker.Models
{
    /// <summary>
    /// Base class of the registry rows, such as RegistryEntry.
    /// </summary>
    public class RegistryItem
    {
    }
}
