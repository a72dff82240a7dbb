/*
 * Holds the display state of one tutorial page: its position among all pages, its title and body
 * text, two image names and a dark or light foreground style. The image names are turned into
 * ImageSource objects by ImageHelper on every property read rather than being stored. The two tap
 * commands move nothing themselves. They build a MOVEDOWN or MOVEUP EvletroCommand and hand it to
 * ViewModelListener, which TutorialPageViewModel sets to itself and uses to change its current
 * position. The foreground style decides both the text color and which arrow images are loaded.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using Evletro.Companion.Tutorials;
using System;
using System.Windows.Input;
using Evletro.Companion.Tutorials.ViewModels;

namespace Evletro.Companion.Tutorials.ViewModels
{
    public class TutorialViewModel : ViewModel
    {
        /// <summary>
        /// Index and total count are set by TutorialPageViewModel from its loop counter, starting
        /// at 0. The view binds both to decide which arrows to show.
        /// </summary>
        private int _index;
        private int _totalItems;
        /// <summary>
        /// These names are assigned only in the constructor, so the image properties built from
        /// them raise no change notifications.
        /// </summary>
        private string _backgroundImageName;
        private string _featureImageName;
        /// <summary>
        /// Dark gives Color.Black and the _dark arrow images; any other value gives white text and
        /// the _light arrows.
        /// </summary>
        private Tutorial.ForegroundColor _foregroundColorStyle;

        private string _titleText;
        private string _bodyText;

        /// <summary>
        /// Each command is created on the first read of its property and the same instance is
        /// returned afterwards.
        /// </summary>
        private ICommand _previousTutorialClickedCommand;
        private ICommand _nextTutorialClickedCommand;

        public TutorialViewModel(int index, int totalItems, string title, string bodyText, string backgroundImageName, string featureImageName, Tutorial.ForegroundColor foregroundColorStyle)
        {
            _index = index;
            _totalItems = totalItems;
            _titleText = title;
            _bodyText = bodyText;
            _backgroundImageName = backgroundImageName;
            _featureImageName = featureImageName;
            _foregroundColorStyle = foregroundColorStyle;
        }

        #region Commands

        /// <summary>
        /// Previous sends MOVEDOWN, which the listener handles by lowering the position by one. The
        /// listener is checked when the command runs, so a tap with no listener set does nothing.
        /// </summary>
        public ICommand PreviousTutorialClickCommand
        {
            get
            {
                if (_previousTutorialClickedCommand == null)
                {
                    _previousTutorialClickedCommand = new Command(() => {
                        if (ViewModelListener != null)
                        {
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.MOVEDOWN);
                            ViewModelListener.OnCommandTriggered(this, cmd);
                        }
                    });
                }
                return _previousTutorialClickedCommand;
            }
        }

        /// <summary>
        /// Next sends MOVEUP, which the listener handles by raising the position by one, as long as
        /// it stays below the tutorial count.
        /// </summary>
        public ICommand NextTutorialClickCommand
        {
            get
            {
                if (_nextTutorialClickedCommand == null)
                {
                    _nextTutorialClickedCommand = new Command(() => {
                        if (ViewModelListener != null)
                        {
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.MOVEUP);
                            ViewModelListener.OnCommandTriggered(this, cmd);
                        }
                    });
                }
                return _nextTutorialClickedCommand;
            }
        }

        #endregion

        #region View logic

        /// <summary>
        /// The setter raises a notification so a bound TutorialView recomputes its arrow
        /// visibility.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set {
                _index = value;
                OnPropertyChanged("Index");
            }
        }
        public int TotalItems
        {
            get { return _totalItems; }
            set {
                _totalItems = value;
                OnPropertyChanged("TotalItems");
            }
        }

        /// <summary>
        /// Each read calls ImageHelper again, so every read returns a newly resolved ImageSource.
        /// </summary>
        public ImageSource BackgroundImage
        {
            get
            {
                return ImageHelper.GetImageSource(_backgroundImageName, false);
            }
        }

        public ImageSource FeatureImage
        {
            get
            {
                return ImageHelper.GetImageSource(_featureImageName, false);
            }
        }

        public string TitleText
        {
            get { return _titleText; }
            set
            {
                _titleText = value;
                OnPropertyChanged("TitleText");
            }
        }

        public string BodyText
        {
            get { return _bodyText; }
            set
            {
                _bodyText = value;
                OnPropertyChanged("BodyText");
            }
        }

        /// <summary>
        /// Example: a Dark style gives black text, and a value other than Dark gives white. This
        /// keeps text readable on the background image chosen with that style.
        /// </summary>
        public Color TextColor
        {
            get
            {
                if (_foregroundColorStyle == Tutorial.ForegroundColor.Dark)
                {
                    return Color.Black;
                }
                return Color.White;
            }
        }

        /// <summary>
        /// The arrow images pass true as the second argument to ImageHelper, while the background
        /// and feature images pass false.
        /// </summary>
        public ImageSource ArrowLeftImageSource
        {
            get
            {
                if (_foregroundColorStyle == Tutorial.ForegroundColor.Dark)
                {
                    return ImageHelper.GetImageSource("tutorial_arrow_left_dark", true);
                }
                return ImageHelper.GetImageSource("tutorial_arrow_left_light", true);
            }
        }

        public ImageSource ArrowRightImageSource
        {
            get
            {
                if (_foregroundColorStyle == Tutorial.ForegroundColor.Dark)
                {
                    return ImageHelper.GetImageSource("tutorial_arrow_right_dark", true);
                }
                return ImageHelper.GetImageSource("tutorial_arrow_right_light", true);
            }
        }

        #endregion
    }
}
