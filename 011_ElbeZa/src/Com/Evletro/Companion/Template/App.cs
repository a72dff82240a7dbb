using Com.Evletro.Common.Template;
using Com.Evletro.Companion.Util;
using Com.Evletro.ElbeZa;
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
            CompanionAppConfig.Init(new ElbeZaAppConfig());

            // The brand dictionary comes last, so its values win over the shared ones.
            Resources.MergedDictionaries.Add(new Com.Evletro.Companion.Resources.Styles_XF());
            Resources.MergedDictionaries.Add(new Com.Evletro.ElbeZa.Resources.Styles_XF());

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
        }

        public void OverridePages()
        {
        }
    }
}
