/*
 * Declares property access by name at runtime: CanRead and CanWrite checks, alongside untyped
 * ReadValue and WriteValue.
 */
namespace Mivenor.Common
{
    public interface IDynamicallyAccessible
    {
        bool CanRead(string property);
        bool CanWrite(string property);
        object ReadValue(string property);
        void WriteValue(string property, object value);
    }
}
