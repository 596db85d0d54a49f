// Stand-in for the managed interfaces of the common library Lornevia.CommonAndInterfaces
// (ManagedInterfaces), which is not in this repository: only the members that the dialogs call.
using System;

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    public interface ILanguageUser
    {
        void OnLanguageChanged(object sender, EventArgs e);
    }

    public interface ILanguageManager
    {
        void Advice(ILanguageUser user);
        string GetString(string section, string key);
    }

    public interface IDataSourceManager
    {
        object ActiveDataSource { get; }
    }

    public interface IDataSource
    {
        string UniqueName { get; }
    }

    /// <summary>
    /// Marks the data source of the local application.
    /// </summary>
    public interface ILocalApplication
    {
    }
}
