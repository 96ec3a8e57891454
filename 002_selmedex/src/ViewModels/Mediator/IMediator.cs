/*
 * SendMessage passes on a message together with the colleague that sent it.
 */
namespace Selmedex.ViewModels.Mediator
{
    public interface IMediator
    {
        void SendMessage(IColleague caller, object msg);
    }
}
