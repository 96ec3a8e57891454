/*
 * Command that asks the CSV format edit view model to delete a format, and ignores the command
 * parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CsvFormatEditDeleteFormatCommand : RelayCommand<CsvFormatEditViewModel>
    {
        public CsvFormatEditDeleteFormatCommand(CsvFormatEditViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.DeleteFormat();
        }
    }
} // End Namespace.
