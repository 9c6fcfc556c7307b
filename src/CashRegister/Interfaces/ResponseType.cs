/*
 * Classifies an answer read by Communication.ToResponse as success, information or error.
 */
namespace Ixledex.CashRegister.Interfaces
{
    public enum ResponseType
    {
        Success,
        Info,
        Error
    }
}
