/*
 * Thin controller for choosing parking entries in settings: it creates a
 * SettingsParkingSelectionViewModel for the given key and forwards entry lists and name filter
 * text to it. Commands coming back from view models are ignored.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.ViewModels;
using Evletro.Companion.ViewModels;

namespace Evletro.Companion.Controller.Page
{
    public class SettingsParkingSelectionPageController : PageController, ViewModelListener
    {
        private string _key;

        public SettingsParkingSelectionViewModel SettingsParkingSelectionViewModel { get; set; }

        public SettingsParkingSelectionPageController(string key)
        {
            _key = key;
            // The key is handed to the view model, which decides what it selects.
            SettingsParkingSelectionViewModel = new SettingsParkingSelectionViewModel(_key);
        }

        internal void AddEntries(List<Odv> list)
        {
            // The whole list is handed to the view model to build its entries.
            SettingsParkingSelectionViewModel.GenerateList(list);
        }

        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {}

        public override void Resume()
        {}

        public override void Pause()
        {}

        public override void TearDown()
        {}

        internal void SetNameFilter(string newTextValue)
        {
            SettingsParkingSelectionViewModel.SetNameFilter(newTextValue);
        }
    }
}
