/*
 * User name and password pair checked by attributes: both are required, and the password must be 6
 * to 100 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Selmedex.Models
{
    public class UserValidationModel
    {
        [Required]
        [Display(Name = "UserName")]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        [StringLength(100, ErrorMessage = "The {0} must be at least {2} and at max {1} characters long.", MinimumLength = 6)]
        public string Password { get; set; }
    }
}
