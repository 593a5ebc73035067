/*
 * Singleton that drives the setup wizard's page sequence. It tracks the current step, creates each
 * step's page Grid once and caches it in a Hashtable, and swaps the cached page into the parent
 * Grid set through SetParentControl. Button enable flags and captions are exposed as notifying
 * properties for binding. Moving past the last step, or any call to OnClose, raises Closed for the
 * host to act on.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;

namespace Setup.Manager
{
    /// <summary>
    /// NextPage and PrevPage move by incrementing and decrementing this value, so the numbering
    /// must stay contiguous.
    /// </summary>
    public enum InstallStep
    {
        Step1 = 1,
        Step2 = 2,
        Step3 = 3,
        Step4 = 4,
    }

    public partial class WizardManager : INotifyPropertyChanged
    {
        #region Declare
        private Grid? _Parent = null;
        private static WizardManager? _Instance=null;

        /// <summary>
        /// Page cache keyed by InstallStep. A missing key reads as null, which NextPage uses to
        /// decide when to create a page.
        /// </summary>
        Hashtable _Pages = new Hashtable();
        #endregion

        #region Event

        public event EventHandler? Closed;

        protected void OnPropertyChanged(String PropertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }

        public void OnClose()
        {
            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        #endregion

        #region  Property
        private bool _IsPrevEnable = false;
        private InstallStep _Step = InstallStep.Step1;
        private string _NextButtonText = "다음 >";
        private string _PrevButtonText = "< 이전";
        private string _CloseButtonText = "취소";
        private bool _IsNextEnable = true;
        private bool _IsCloseEnable = true;

        public event PropertyChangedEventHandler? PropertyChanged;
        public static WizardManager Instance
        {
            get
            {
                _Instance ??= new WizardManager();
                return _Instance;
            }
        }

        public Grid Parent
        {
            // Returns null until SetParentControl is called, and the ?. calls in the page methods
            // then skip the swap.
            get => _Parent!;
            set => _Parent = value;
        }

        public InstallStep Step
        {
            get { return _Step; }
            set
            {
                // Previous is disabled only on the first step. Step itself raises no change
                // notification.
                _Step = value;

                if (value == InstallStep.Step1) IsPrevEnable = false;
                else IsPrevEnable = true;
            }
        }

        public bool IsPrevEnable
        {
            get { return _IsPrevEnable; }
            set 
            { 
                _IsPrevEnable = value;
                OnPropertyChanged("IsPrevEnable");
            }
        }

        public bool IsNextEnable
        {
            get { return _IsNextEnable; }
            set 
            {
                _IsNextEnable = value;
                OnPropertyChanged("IsNextEnable");
            }
        }

        public bool IsCloseEnable
        {
            get { return _IsCloseEnable; }
            set 
            {
                _IsCloseEnable = value;
                OnPropertyChanged("IsCloseEnable");
            }
        }

        public string NextButtonText
        {
            get { return _NextButtonText; }
            set
            {
                _NextButtonText = value;
                OnPropertyChanged("NextButtonText");
            }
        }

        public string PrevButtonText
        {
            get { return _PrevButtonText; }
            set
            {
                _PrevButtonText = value;
                OnPropertyChanged("PrevButtonText");
            }
        }

        public string CloseButtonText
        {
            get { return _CloseButtonText; }
            set
            {
                _CloseButtonText = value;
                OnPropertyChanged("CloseButtonText");
            }
        }
        #endregion

        #region  Interface
        /// <summary>
        /// Adds the Step1 page while the wizard is on Step1 and shows it. Hashtable.Add throws if
        /// that key already exists, so this runs once.
        /// </summary>
        internal void LoadPage()
        {
            if(Step == InstallStep.Step1) _Pages.Add(InstallStep.Step1, new Setup.Wizard.Step1());

            Parent?.Children.Clear();
            Parent?.Children.Add((Grid)_Pages[InstallStep.Step1]!);
        }

        public void SetParentControl(Grid c)
        {
            Parent = c;
        }

        /// <summary>
        /// At Step4 the wizard ends by raising Closed instead of advancing. Otherwise the step
        /// moves forward and its page is created on first visit, then reused.
        /// </summary>
        public void NextPage()
        {
            if (Step == InstallStep.Step4)
            {
                OnClose();
                return;
            }

            Step++;

            if (_Pages[Step] == null)
            {
                switch (Step)
                {
                    case InstallStep.Step1: _Pages.Add(InstallStep.Step1, new Setup.Wizard.Step1()); break;
                    case InstallStep.Step2: _Pages.Add(InstallStep.Step2, new Setup.Wizard.Step2()); break;
                    case InstallStep.Step3: _Pages.Add(InstallStep.Step3, new Setup.Wizard.Step3()); break;
                    case InstallStep.Step4: _Pages.Add(InstallStep.Step4, new Setup.Wizard.Step4()); break;
                    default: break;
                }
            }

            Parent?.Children.Clear();
            Parent?.Children.Add((Grid)_Pages[Step]!);
        }

        /// <summary>
        /// Steps back and shows the cached page, which exists because every earlier step was
        /// visited on the way forward.
        /// </summary>
        public void PrevPage()
        {
            Step--;

            Parent?.Children.Clear();
            Parent?.Children.Add((Grid)_Pages[Step]!);

        }
        #endregion

    }
}
