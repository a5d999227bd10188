using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Interfaces
{
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Gets a collection of string which can be used for diagnostics and debugging.
        /// Shows which services are registered and whether their instances exist.
        /// </summary>
        public static IEnumerable<string> GetDiagnosticsDump([DisallowNull] this IApplicationServiceProvider serviceProvider)
        {
            // The header matches the ';'-separated rows below, for pasting into a spreadsheet.
            yield return "Service; Implemented by; Instance created";

            // Rows are sorted by contract name so that dumps can be compared.
            foreach (var service in serviceProvider.GetServiceRegistrations().OrderBy(service => service.ContractType.SimpleAssemblyQualifiedName()))
            {
                yield return string.Join(";",
                    
                  service.ContractType.SimpleAssemblyQualifiedName(),
                  service.InstanceType.SimpleAssemblyQualifiedName(),
                  (service.Instance != null).ToString());
            }
        }
    }
}
