/*
 * Service that the widget host binds to fill departure lists; each OnGetViewFactory call returns a
 * new WidgetDepartureListProvider built from the request's intent, which carries the widget id.
 */
using Android.App;
using Android.Content;
using Android.Widget;

namespace Com.Evletro.Companion.Droid.Widget
{
    [Service (Name = "com.evletro.companion.WidgetDepartureListService", Permission = "android.permission.BIND_REMOTEVIEWS")]
    public class WidgetDepartureListService : RemoteViewsService
    {
        public WidgetDepartureListService ()
        {
        }

        public override RemoteViewsService.IRemoteViewsFactory OnGetViewFactory (Intent intent) {
            return new WidgetDepartureListProvider (this, intent);
        }
    }
}
