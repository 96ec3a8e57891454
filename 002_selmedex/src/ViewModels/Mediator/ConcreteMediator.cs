/*
 * Passes each message to every registered colleague except the sender, in registration order. A
 * colleague added twice receives the message twice, and the sender is excluded by reference
 * comparison.
 */
using System.Collections.Generic;

namespace Selmedex.ViewModels.Mediator
{
    public class ConcreteMediator : IMediator
    {
        List<IColleague> colleagues;
        public ConcreteMediator()
        {
            colleagues = new List<IColleague>();
        }

        public void AddColleague(IColleague colleague)
        {
            colleagues.Add(colleague);
        }

        public void SendMessage(IColleague caller, object msg)
        {
            foreach (IColleague cl in colleagues)
            {
                if (cl != caller)
                    cl.Receive(msg);
            }
        }
    }
}
