/*
 * A titled settings group that builds its own view, has a mode string and returns its child
 * settings.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views.Settings
{
    /**
     * Interface describing a Group.
     */
    public interface ISettingsGroup
    {
        string Title { get; set; }

        View GetView();

        List<ISettingsType> GetSubsettings();

        string Mode { get; set; }
    }
}
