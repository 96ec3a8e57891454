/*
 * Requires a single email address in valid address format.
 */
using System.ComponentModel.DataAnnotations;

namespace Selmedex.Models
{
    public class ForgotDetailsModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
