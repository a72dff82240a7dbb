using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Profile.File;
using Com.Evletro.Common.Template;
using Com.Evletro.Common.TripGraphic;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Views;
using Com.Evletro.ElbeZa;
using ElbeZa.PageController;
using ElbeZa.Views;
using Evletro.Companion.Efa.Views.Point;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template
{
    /// <summary>
    /// The ElbeZa app: registers the brand config, loads the shared and the brand styles, starts
    /// through BaseApplicationHelper and shows the main page. The lifecycle is passed on to the
    /// helper and announced to the "OnAppStart", "OnAppSleep" and "OnAppResume" subscribers.
    /// </summary>
    public class App : Application, IEvletroBaseApplication
    {
        private readonly BaseApplicationHelper _helper;

        public App()
        {
            // The styles come first: the config's settings build views that use them. The brand
            // dictionary comes last, so its values win over the shared ones.
            Resources.MergedDictionaries.Add(new Com.Evletro.Companion.Resources.Styles_XF());
            Resources.MergedDictionaries.Add(new Com.Evletro.ElbeZa.Resources.Styles_XF());

            CompanionAppConfig.Init(new ElbeZaAppConfig());
            ProfileManager.Init(new FileProfileManager(true));

            _helper = new BaseApplicationHelper(this);
            _helper.AssemblyName = GetType().Assembly.GetName().Name;
            _helper.InitApplication();

            MainPage = new Page.MainPage();
        }

        protected override void OnStart()
        {
            _helper.OnLaunched();
            MessagingCenter.Send<Application>(this, "OnAppStart");
        }

        protected override void OnSleep()
        {
            _helper.OnSuspending();
            MessagingCenter.Send<Application>(this, "OnAppSleep");
        }

        protected override void OnResume()
        {
            _helper.OnResuming();
            MessagingCenter.Send<Application>(this, "OnAppResume");
        }

        public void ResetSettings()
        {
        }

        /// <summary>
        /// The brand's own views and controllers replace the shared ones wherever those are built
        /// through their TEMPLATE_TYPE.
        /// </summary>
        public void SetCustomizedControls()
        {
            TripPageController.TEMPLATE_TYPE = typeof(TELVILIATripPageController);
            TripPageHeaderView.TEMPLATE_TYPE = typeof(TELVILIATripPageHeaderView);
            DateTimeButton.TEMPLATE_TYPE = typeof(TELVILIADateTimeButton);
            Page.MasterPageItemView.TEMPLATE_TYPE = typeof(TELVILIAMasterPageItemView);
            OdvMapDetailView.TEMPLATE_TYPE = typeof(TELVILIAOdvMapDetailView);
            BottomParkObjContentView.TEMPLATE_TYPE = typeof(TELVILIABottomParkObjContentView);
            TripGraphicHelper.TEMPLATE_TYPE = typeof(TELVILIATripGraphicHelper);
            TripGraphicTripDrawer.TEMPLATE_TYPE = typeof(TELVILIATripGraphicTripDrawer);
        }

        public void OverridePages()
        {
        }
    }
}
