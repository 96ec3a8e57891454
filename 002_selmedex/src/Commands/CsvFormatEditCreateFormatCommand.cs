/*
 * Command that asks the CSV format edit view model to create a format, and ignores the command
 * parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CsvFormatEditCreateFormatCommand : RelayCommand<CsvFormatEditViewModel>
    {
        public CsvFormatEditCreateFormatCommand(CsvFormatEditViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.CreateFormat();
        }
    }
} // End Namespace.
