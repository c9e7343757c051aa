/*
 * Declares CardTerminalSettle, a class with no fields, properties or methods.
 */
namespace Rallaria.CardTerminalCommunicator.Model
{
    public class CardTerminalSettle
    {

    }
}
