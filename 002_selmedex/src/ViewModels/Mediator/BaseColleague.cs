/*
 * Holds the mediator that a derived colleague uses to reach the others.
 */
namespace Selmedex.ViewModels.Mediator
{
    public abstract class BaseColleague
    {
        public BaseColleague(IMediator mediator)
        {
            this.Mediator = mediator;
        }
        protected IMediator Mediator { get; set; }
    }
}
