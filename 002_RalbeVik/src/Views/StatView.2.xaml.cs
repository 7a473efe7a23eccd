using System.Collections.ObjectModel;
using RalbeVik.Service;
using RalbeVik.Services;
using RalbeVik.ViewModels;
using Font = Microsoft.Maui.Font;

namespace RalbeVik.Views;


public partial class StatView : BasePage
{
    /// <summary>
    /// Linear search by TeamId; returns the first matching row's index, or -1 when no team has that
    /// id or the collection is empty.
    /// </summary>
    private int IndexOf(ObservableCollection<TeamStats> players, int id)
    {
        int i;
        for (i = 0; i < players.Count; i++)
        {
            if (players[i].TeamId == id)
            {
                return i;
            }
        }
        return -1;
    }
}
