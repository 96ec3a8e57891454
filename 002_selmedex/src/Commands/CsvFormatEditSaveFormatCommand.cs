/*
 * Command that tells the CSV format edit view model to save the format, and ignores the command
 * parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CsvFormatEditSaveFormatCommand : RelayCommand<CsvFormatEditViewModel>
    {
        public CsvFormatEditSaveFormatCommand(CsvFormatEditViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.SaveFormat();
        }
    }
} // End Namespace.
