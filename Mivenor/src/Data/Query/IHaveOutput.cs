/*
 * Declares a settable Output value.
 */
namespace Mivenor.Data.Query
{
    public interface IHaveOutput
    {
        Output Output { get; set; }
    } 
}
