/*
 * Finds port names in the registry, filtered by one string or by a list of strings.
 */
using System.Collections.Generic;

namespace Selmedex.DataModels.Interfaces
{
    public interface IComPortFinder
    {
        List<string> GetPortsFromRegistry(string filter);
        List<string> GetPortsFromRegistry(List<string> filters);
    }
}
