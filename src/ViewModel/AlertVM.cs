using System;

namespace EPM2AlertList.ViewModel
{
    public class AlertVM : EasyPrinterManagerV2.ViewModel.Common.ViewModelBase
    {
        #region Properties
        private string _DateTime = null;
        private string _Severity = null;
        private string _Description = null;

        public string DateTime
        {
            get
            {
                return this._DateTime;
            }
            set
            {
                this._DateTime = value;
                this.OnPropertyChanged("DateTime");
            }
        }

        public string Severity
        {
            get
            {
                return this._Severity;
            }
            set
            {
                this._Severity = value;
                this.OnPropertyChanged("Severity");
            }
        }

        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this._Description = value;
                this.OnPropertyChanged("Description");
            }
        }      

        #endregion
    }
}
