/*
 * Mediator participant: Receive accepts a message of any type.
 */
namespace Selmedex.ViewModels.Mediator
{
    public interface IColleague
    {
        void Receive(object msg);
    }
}
