// Stands in for XNA 3.1's Storage namespace, which the code imports but never uses: one empty type so
// that the using directives compile. All file access goes through System.IO.
namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private StorageDevice()
        {
        }
    }
}
