/*
 * Validation model that requires a user name for a calibration credit purchase.
 */
using System.ComponentModel.DataAnnotations;

namespace Selmedex.Models
{
    public class CalibrationCreditPurchaseModel
    {
        [Required]
        [Display(Name = "UserName")]
        public string UserName { get; set; }
    }
}
