/*
 * Stores and reads string settings keyed by ConfigurationKey through a repository of
 * ConfigurationVariable records. The enum member's name is used as the stored Key text. Both
 * methods look up a setting by scanning the repository's All sequence for the first record whose
 * Key matches.
 */
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services
{
    internal class ConfigurationManager : IConfiguration
    {
        private readonly IRepository<ConfigurationVariable> _variableRepo;

        public ConfigurationManager(IRepository<ConfigurationVariable> variableRepo)
        {
            _variableRepo = variableRepo;
        }

        public string GetValue(ConfigurationKey key)
        {
            var variable = _variableRepo.All.FirstOrDefault(@var => @var.Key == key.ToString());
            return variable?.Value;
        }

        public void SetValue(ConfigurationKey key, string value)
        {
            // We can only have one record per key, so check if we already have one.
            var variable = _variableRepo.All.FirstOrDefault(@var => @var.Key == key.ToString());
            // An existing record is updated in place rather than a second one being added, so
            // repeated calls for a key keep a single record.
            if (variable == null)
            {
                variable = new ConfigurationVariable {Key = key.ToString(), Value = value};
            }
            else
            {
                variable.Value = value;
            }

            _variableRepo.Save(variable);
        }
    }
}
