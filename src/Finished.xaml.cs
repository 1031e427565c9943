/*
 * Final step of a purchase, shown in a timed window whose timeout value is passed to the base
 * constructor. Every way out ends by saving the survey for CardId and then closing: the timeout,
 * the finish button, the Return key, and the suggestion path after its Survey dialog. A
 * satisfaction rating creates the survey object on demand through CurrentSurvey and shows either
 * the complain or the suggest button.
 */
using System;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using BelbeTra.VendingMachines.Tagging.Core.Data;

namespace BelbeTra.VendingMachines.Tagging.UI
{
	/// <summary>
	/// Interaction logic for Finished.xaml
	/// </summary>
    public partial class Finished : TimedWindow
    {
        private static readonly log4net.ILog _logManager = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Guid CardId { 
            get { return _cardId; } 
            set { _cardId = value; } 
        }
        /// <summary>
        /// Passed to TimedWindow's constructor as this window's timeout value.
        /// </summary>
        private const int CK_WaitForClose = 60;
        private Guid _cardId;

        private BelbeTra.VendingMachines.Tagging.Core.Survey _survey;
        /// <summary>
        /// Creates the survey on first read, so a rating always has an object to write to; _survey
        /// stays null until a rating or an assignment happens.
        /// </summary>
        private BelbeTra.VendingMachines.Tagging.Core.Survey CurrentSurvey
        {
            get
            {
                if (_survey == null)
                {
                    _survey = new BelbeTra.VendingMachines.Tagging.Core.Survey();
                }
                return _survey;
            }
            set
            {
                _survey = value;
            }
        }

        public Finished() : base(CK_WaitForClose)
        {
            InitializeComponent();

            this.TimeoutFunction += ReturnToStart;

        }

        private void ReturnToStart()
        {
            SaveSurvey();
            Close();
        }

        /// <summary>
        /// Without a rating _survey is still null, and the save is still made for the card, but
        /// with a plain object instead of a survey.
        /// </summary>
        private void SaveSurvey()
        {
            if (_survey != null)
            {
                BDHelper.SaveSurvey(_cardId, _survey);
            }
            else
            {
                BDHelper.SaveSurvey(_cardId, new Object());
            }
        }

        private void Finish()
        {
            SaveSurvey();
            Close();
        }
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        private void TimedWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Finish();
            }
        }
        /// <summary>
        /// The timer is stopped first so the timeout cannot fire while the modal Survey window is
        /// open; ShowDialog blocks until that window closes, then the survey is saved and this
        /// window closes.
        /// </summary>
        private void btnSuggest_Click(object sender, RoutedEventArgs e)
        {
            StopTimer();
            this.Hide();
            NextWindow = new Survey();
            ((Survey)NextWindow).SurveyInfo = _survey;
            NextWindow.ShowDialog();

            SaveSurvey();

            Close();
        }

        /// <summary>
        /// Exactly one of the two buttons ends up visible: ratings below Indifferent show
        /// btnComplain and collapse btnSuggest, while Indifferent and above do the reverse.
        /// </summary>
        private void overallSatisfaction_Rated(int level)
        {
            CurrentSurvey.OverallSatisfactionLevel = (BelbeTra.VendingMachines.Tagging.Core.SatisfactionLevel)level;

            this.btnComplain.Visibility = (level < (int)BelbeTra.VendingMachines.Tagging.Core.SatisfactionLevel.Indifferent) ? Visibility.Visible : Visibility.Collapsed;
            this.btnSuggest.Visibility = (level >= (int)BelbeTra.VendingMachines.Tagging.Core.SatisfactionLevel.Indifferent) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
