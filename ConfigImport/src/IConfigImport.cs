/*
 * Contract for an importer with a display name that loads configs, grouped by type, from a
 * workspace path.
 */
using System;
using System.Collections.Generic;

namespace ConfigImport
{
    public interface IConfigImport
    {
        string GuiName { get; }

        Dictionary<Type, List<object>> LoadComponentConfigs(string workspacePath, bool validate);
    }
}
