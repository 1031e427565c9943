/*
 * Collects a customer survey in a timed window. Rating handlers and a comment box write into the
 * Core Survey object supplied through SurveyInfo. The window closes on the finish button or when
 * the timer expires. The comment box shows placeholder text that is cleared on focus and restored
 * when the box is left empty, and that placeholder is never stored as the observation.
 */
using log4net;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for Survey.xaml
    /// </summary>
    public partial class Survey : TimedWindow
    {
        private static readonly ILog _logManager = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Tagging.Core.Survey _survey;
        public Tagging.Core.Survey SurveyInfo
        {
            get { return _survey; }
            set { _survey = value; }
        }

        private const int CK_WaitForClose = 60;
        private const string CK_PlaceHolder = "Deixe aqui seu comentário para nós!\r\nInclua seu nome, e-mail e telefone caso deseje uma resposta.";

        /// <summary>
        /// Passes CK_WaitForClose to the TimedWindow base and hooks ReturnToStart as the timeout
        /// action; setting the placeholder here fires TextChanged before SurveyInfo can have been
        /// assigned.
        /// </summary>
        public Survey() : base(CK_WaitForClose)
        {
            InitializeComponent();
            TimeoutFunction += new System.Action(ReturnToStart);
            txtObs.Text = CK_PlaceHolder;
            ShutdownOnClose = false;
        }

        private void ReturnToStart()
        {
            Close();
        }

        private void Finish()
        {
            Close();
        }
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }
        
        /// <summary>
        /// These rating handlers write to _survey without a null check, so SurveyInfo must be set
        /// before any rating event fires; the int level is cast directly to SatisfactionLevel.
        /// </summary>
        private void productSatisfaction_Rated(int level)
        {
            _survey.ProductSatisfactionLevel = (Tagging.Core.SatisfactionLevel)level;
        }

        private void machineSatisfaction_Rated(int level)
        {
            _survey.MachineSatisfactionLevel = (Tagging.Core.SatisfactionLevel)level;
        }

        private void priceSatisfaction_Rated(int level)
        {
            _survey.PriceSatisfactionLevel = (Tagging.Core.SatisfactionLevel)level;
        }

        private void storeSatisfaction_Rated(int level)
        {
            _survey.StoreSatisfactionLevel = (Tagging.Core.SatisfactionLevel)level;
        }

        private void txtObs_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank text and the placeholder (compared trimmed and case-insensitively) are
            // skipped, so emptying the box leaves the last stored Observation unchanged.
            if (_survey != null && txtObs.Text.Trim() != string.Empty && txtObs.Text.Trim().ToLower() != CK_PlaceHolder.ToLower())
            {
                _survey.Observation = txtObs.Text;
            }
        }

        private void txtObs_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtObs.Text == CK_PlaceHolder)
            {
                txtObs.Text = string.Empty;
            }
        }

        private void txtObs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtObs.Text == string.Empty)
            {
                txtObs.Text = CK_PlaceHolder;
            }
        }

        private void TimedWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F17 appends a fixed domain suffix and moves the selection to the end so typing
            // continues after it.
            if (e.Key == Key.F17)
            {
                txtObs.Text += ".com.br";
                txtObs.Select(txtObs.Text.Length, txtObs.Text.Length);
            }
        }
    }
}
