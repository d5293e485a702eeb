/*
 * Holds the state shared by the main window's bindings and its worker thread: connection string,
 * separator, counters, progress, status and the error list. Each setter stores the value and
 * raises PropertyChanged with the property's name, even when the value is unchanged, so bound
 * controls refresh.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace RunScript
{
    public class ScriptModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<ErroVM> _logErros = new ObservableCollection<ErroVM>();
        string _statusConexao;
        string _resultado;
        int _queryExecutadas;
        string _connectionString;
        int _progressFileMax;
        int _progressFileValue;
        int _qtdeArquivosExecutados;
        string _nomeArquivoEmExecucao;
        bool _isBusy;
        /// <summary>
        /// The separator used to split scripts into commands, '$' by default.
        /// </summary>
        char _charBreakText;

        public ScriptModel()
        {
            _statusConexao = "Aguardando";
            _queryExecutadas = 0;
            // Default target: local server, database Exemplo, Windows authentication.
            _connectionString = "Server=.;Database=Exemplo;Trusted_Connection=true";
            _isBusy = false;
            _charBreakText = '$';
            _progressFileMax = 0;
        }

        public string ConnectionString { get { return _connectionString; } set { _connectionString = value; OnPropertyChanged("ConnectionString"); } }
        public string StatusConexao { get { return _statusConexao; } set { _statusConexao = value; OnPropertyChanged("StatusConexao"); } }
        public string Resultado { get { return _resultado; } set { _resultado = value; OnPropertyChanged("Resultado"); } }
        /// <summary>
        /// Replacing the collection notifies bindings, but the window only clears and adds to the
        /// existing one.
        /// </summary>
        public ObservableCollection<ErroVM> LogErros { get { return _logErros; } set { _logErros = value; OnPropertyChanged("LogErros"); } }
        public int QueryExecutadas { get { return _queryExecutadas; } set { _queryExecutadas = value; OnPropertyChanged("QueryExecutadas"); } }
        public int ProgressFileMax { get { return _progressFileMax; } set { _progressFileMax = value; OnPropertyChanged("ProgressFileMax"); } }
        public int ProgressFileValue { get { return _progressFileValue; } set { _progressFileValue = value; OnPropertyChanged("ProgressFileValue"); } }
        public int QtdeArquivosExecutados { get { return _qtdeArquivosExecutados; } set { _qtdeArquivosExecutados = value; OnPropertyChanged("QtdeArquivosExecutados"); } }
        public string NomeArquivoEmExecucao { get { return _nomeArquivoEmExecucao; } set { _nomeArquivoEmExecucao = value; OnPropertyChanged("NomeArquivoEmExecucao"); } }
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; OnPropertyChanged("IsBusy"); } }
        public char CharBreakText { get { return _charBreakText; } set { _charBreakText = value; OnPropertyChanged("CharBreakText"); } }

        /// <summary>
        /// The name passed in must match the property exactly, or bindings to that property will
        /// not update.
        /// </summary>
        protected void OnPropertyChanged(string texto)
        {
            // The handler is copied first, so a subscriber removed between the null check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler ph = PropertyChanged;
            if (ph != null) { ph(this, new PropertyChangedEventArgs(texto)); }
        }
    }
}
