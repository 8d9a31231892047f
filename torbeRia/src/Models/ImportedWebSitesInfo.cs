/*
 * Record keyed by Id, holding an imported websites string and the DateTime of that import.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace torbeRia.Models
{
    public class ImportedWebSitesInfo
    {
        [Key] public string Id { get; set; }
        public string ImportedWebSites { get; set; }
        public DateTime ImportDate { get; set; }
    }
}
