/*
 * Declares an empty interface with no members; MainWindow implements it.
 */
namespace Interfaces
{
    public interface IDestroyer
    {
    }
}
