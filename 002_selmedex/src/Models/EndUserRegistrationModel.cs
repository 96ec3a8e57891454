/*
 * Registration form data checked by data annotation attributes. Email, first and last name, user
 * name, company and password are required, and the email must be in address format.
 */
using System.ComponentModel.DataAnnotations;

namespace Selmedex.Models
{
    public class EndUserRegistrationModel
    {
        [Required]
        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }

        [Required]
        [Display(Name = "First Name")]
        public string FirstName { get; set; }

        [Required]
        [Display(Name = "Last Name")]
        public string LastName { get; set; }

        [Required]
        [Display(Name = "User Name")]
        public string UserName { get; set; }

        [Required]
        public string Company { get; set; }

        /// <summary>
        /// The address lines and Country have no Required attribute, so they may be left empty.
        /// </summary>
        [Display(Name = "Address Line 1")]
        public string AddressLine1 { get; set; }

        [Display(Name = "Address Line 2")]
        public string AddressLine2 { get; set; }

        [Display(Name = "Address Line 3")]
        public string AddressLine3 { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// The message placeholders expand to the display name, the maximum and the minimum, giving
        /// "The Password must be at least 6 and at max 100 characters long."
        /// </summary>
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        [StringLength(100, ErrorMessage = "The {0} must be at least {2} and at max {1} characters long.", MinimumLength = 6)]
        public string Password { get; set; }
    }
}
