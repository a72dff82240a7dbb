namespace Com.Evletro.Common.Util
{
    using System;
    using System.Collections.Generic;
    using Com.Evletro.Common.Efa.Views;
    using Com.Evletro.Common.Extensions;
    using Com.Evletro.Common.I18n;
    using Xamarin.Forms;

    /// <summary>
    /// Error assistant utility class to easily create an "Error assistant view" which provides buttons with customizable actions that could help the user to fix the revealed error.
    /// Can be used to create instant views with the given parameters (controls them automatically)
    /// </summary>
    public static class ErrorAssistant
    {
        /// <summary>
        /// Generates a Error-Assistant-View with the customized parameters in the ErrorAssistantParameters struct
        /// </summary>
        /// <param name="errorAssistantParameters">ErrorAssistantParameters struct</param>
        /// <returns>A View with title, description and buttons with all given actions</returns>
        /// <exception cref="ArgumentException">Counting of action labels and action tasks has to match! one label per actiontask!</exception>
        public static View GenerateErrorAssistantView(ErrorAssistantParameters errorAssistantParameters)
        {
            // fill the local variables with params from parameter struct
            var errorAssistantHeader = errorAssistantParameters.Header;
            // Read from the struct once so that every step below works on the same values.
            var errorAssistantDescription = errorAssistantParameters.Description;
            var errorAssistantActions = errorAssistantParameters.Actions;
            var errorAssistantActionLabels = errorAssistantParameters.ActionLabels;
            var anyButtonClickedAction = errorAssistantParameters.AnyButtonClickedAction;

            // The outer layout holds the header, description and buttons in this order, and each
            // part is added only if it has content.
            StackLayout errorAssistantLayout = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(15, 15, 15, 15),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // A blank or whitespace-only header adds no label, so an empty string and null behave
            // alike.
            if (!string.IsNullOrWhiteSpace(errorAssistantHeader))
            {
                Label errorAssistantLabelHeader = new Label
                {
                    Text = errorAssistantHeader,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // The accessible text joins header and description, so a screen reader announces
                // both on the header alone.
                errorAssistantLabelHeader.SetAutomationProperties(
                 "ErrorAssistant.Header",
                 errorAssistantHeader + " " + errorAssistantDescription);

                // Puts the header into the accessibility tree so it can be focused even though it
                // is not interactive.
                errorAssistantLabelHeader.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                errorAssistantLayout.Children.Add(errorAssistantLabelHeader);
            }

            // The description label is skipped when blank, which leaves the header or the buttons
            // as the only content.
            if (!string.IsNullOrWhiteSpace(errorAssistantDescription))
            {
                Label errorAssistantLabelDescription = new Label
                {
                    Text = errorAssistantDescription,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // The description gets only an automation id, because its text is already read out
                // with the header.
                errorAssistantLabelDescription.SetAutomationProperties(
                    "ErrorAssistant.Description");

                errorAssistantLayout.Children.Add(errorAssistantLabelDescription);
            }

            // Buttons are built only when both lists are set; if either one is null, no buttons
            // appear and no error is thrown.
            if (errorAssistantActionLabels != null && errorAssistantActions != null)
            {
                // Labels and actions are paired by index, so unequal counts would leave a button
                // with no action or an action with no label.
                if (errorAssistantActionLabels.Count != errorAssistantActions.Count)
                {
                    throw new ArgumentException("Number of action labels does not match number of actions!");
                }

                StackLayout buttonLayout = new StackLayout
                {
                    Spacing = 5,
                    Orientation = StackOrientation.Vertical
                };

                for (int i = 0; i < errorAssistantActions.Count; i++)
                {
                    // One button per action, in list order; with empty lists, an empty button
                    // layout is still added.
                    EvletroButton button = new EvletroButton(errorAssistantActionLabels[i])
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                    };

                    // The automation id carries the index, for example "ErrorAssistant.Button.0"
                    // for the first button.
                    button.SetAutomationProperties(
                        "ErrorAssistant.Button." + i.ToString(),
                        errorAssistantActionLabels[i] + I18n.Get("Accessibility_Role_Button"));

                    button.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                    // manually captured, so for looping scope it is passed to the anonymous event handler automatically
                    Action buttonAction = errorAssistantActions[i];

                    // The button's own action runs first and the shared AnyButtonClickedAction
                    // runs after it; if the first one throws, the second does not run.
                    button.Clicked += (o, e) => { buttonAction(); anyButtonClickedAction?.Invoke(); }; // executes the revealed action task
                    buttonLayout.Children.Add(button);
                }

                errorAssistantLayout.Children.Add(buttonLayout);
            }

            return errorAssistantLayout;
        }
    }

    /// <summary>
    /// Structure containing all parameters which could be configured during error assistant view generation
    /// </summary>
    public struct ErrorAssistantParameters
    {
        /// <summary>
        /// A header can be given which looks like a label with a certain style in large font
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// A description can be given which looks like a label with a certain style in small font
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Can be null probably in contatenation with a description, allows to fill in labels of the buttons eventually containing the action tasks
        /// </summary>
        public List<string> ActionLabels { get; set; }

        /// <summary>
        /// Can be null probably in contatenation with a description, allows to pass the action tasks which will be executed once the button is clicked
        /// </summary>
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Can be used to pass a custom action which will be executed on a button click. Task with the lowest priority which will be executed after the action which is passed in the Actions-List above!
        /// </summary>
        public Action AnyButtonClickedAction { get; set; }

        /// <summary>
        /// Specifies if back button in navigation should handle mode change to move back to the former screen (when error assistant is close and can be opened manually)
        /// </summary>
        public bool GoBackAfterButtonClick { get; set; }

        /// <summary>
        /// Specifies if dont clear button click and sequential hiding of error-assistance is allowed
        /// </summary>
        public bool DontHideErrorAssistantOnClick { get; set; }
    }
}
