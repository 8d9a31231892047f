/*
 * User record keyed by its string Id, carrying plain name, email and organization text fields.
 */
using System.ComponentModel.DataAnnotations;

namespace torbeRia.Models
{
    public class MileVioUserInfo
    {
        [Key]
        public string Id { get; set; }

        public string Name { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
    }
}
