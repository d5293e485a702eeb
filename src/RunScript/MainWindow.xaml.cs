/*
 * Runs chosen .sql files against SQL Server on a background thread, one statement at a time, or
 * checks them for the separator character. The window's ScriptModel is the binding source and
 * shared state: the worker writes counters, progress and status into it, and errors reach its
 * LogErros collection through the dispatcher. Execution strips comments and GO lines, marks
 * statement ends with the separator and splits on it. A stop request sets a volatile flag that the
 * worker checks between files, lines and commands, and the abort button then waits for the worker
 * to end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RunScript
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A no-op that the abort loop dispatches so that queued work on the UI thread gets to run.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };
        /// <summary>
        /// Built once, in the constructor, from the model's separator, e.g. ";$" for the default
        /// '$'. It replaces a statement-ending semicolon, so the semicolon stays in the command
        /// text.
        /// </summary>
        private string _Fim_Com_CharSeparador = string.Empty;
        private IList<string> LogErros = new List<string>();
        private Thread _thr;

        public ScriptModel _scriptModel;
        /// <summary>
        /// The UI thread writes this flag and the worker reads it; volatile makes each check see
        /// the latest write without a lock.
        /// </summary>
        private volatile bool _shouldStop;

        public MainWindow()
        {
            InitializeComponent();
            _scriptModel = new ScriptModel();
            this.DataContext = _scriptModel;
            _Fim_Com_CharSeparador = string.Format(";{0}", _scriptModel.CharBreakText);
        }

        private void btnAbrirScripts_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "Document"; dlg.DefaultExt = ".sql"; dlg.Filter = "Text documents (.sql)|*.sql"; dlg.Multiselect = true;
            bool? result = dlg.ShowDialog();
            IList<string> _listanome = new List<string>();
            if (result == true)
            {
                foreach (string filename in dlg.FileNames)
                {
                    try
                    {
                        _listanome.Add(filename);
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        MessageBox.Show("Security error. Please contact your administrator for details.\n\n" +
                                        "Error message: " + ex.Message + "\n\n" +
                                        "Details (send to Support):\n\n" + ex.StackTrace);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Cannot display the image: " +
                                        filename.Substring(filename.LastIndexOf('\\')) +
                                        ". You may not have permission to read the file, or " +
                                        "it may be corrupt.\n\nReported error: " + ex.Message);
                    }
                }
                // Scripts run in this sorted path order, which is by text: 01_a.sql runs before
                // 02_b.sql, but 10_c.sql also runs before 2_d.sql.
                _listanome = _listanome.OrderBy(x => x).ToList();
                // The list is kept as the ItemsSource itself, and the other handlers read it back
                // from there as IList<string>.
                lvwScripts.ItemsSource = _listanome;
            }
        }

        private void btnExecutarScripts_Click(object sender, RoutedEventArgs e)
        {
            _scriptModel.LogErros.Clear();
            _scriptModel.QueryExecutadas = 0;
            _scriptModel.QtdeArquivosExecutados = 0;
            // The flag must be reset here, or a stop request from the last run would end this one
            // at its first check.
            _shouldStop = false;
            IList<string> _listanome = (IList<string>)lvwScripts.ItemsSource;
            if (_listanome == null || _listanome.Count == 0)
            {
                MessageBox.Show("Nenhum arquivos foi encontrado.");
                return;
            }

            _scriptModel.IsBusy = true;
            // A background thread keeps the window responsive and does not keep the process alive
            // after the window closes.
            _thr = new Thread(ExecutarScripts);
            _thr.IsBackground = true;
            _thr.SetApartmentState(ApartmentState.STA);
            _thr.Start();
        }

        private void ExecutarScripts()
        {
            // ItemsSource belongs to a UI element, which can only be read on the UI thread, so the
            // read goes through the dispatcher.
            IList<string> ArquivosNomes = (IList<string>)this.Dispatcher.Invoke(() => lvwScripts.ItemsSource);

            using (SqlConnection cnn = new SqlConnection())
            {
                try
                {
                    cnn.ConnectionString = _scriptModel.ConnectionString;
                    cnn.Open();
                    _scriptModel.StatusConexao = cnn.State.ToString();
                }
                catch (Exception exao)
                {
                    // A failed first open is only shown, and the loop still runs. The open before
                    // each command then retries, and if that throws too, the outer catch logs the
                    // file and moves to the next one.
                    ExibirMessageBox(exao.Message);
                }

                foreach (string nomearquivo in ArquivosNomes)
                {
                    // Stop checks sit here, once per line and once per command, and a request
                    // takes effect at whichever is reached first.
                    if (_shouldStop)
                        break;

                    _scriptModel.NomeArquivoEmExecucao = nomearquivo;
                    _scriptModel.ProgressFileValue = 0;
                    try
                    {
                        string txt = string.Empty;
                        using (StreamReader sr = new StreamReader(nomearquivo))
                        {

                            var sb = new StringBuilder();
                            bool isComments = false;
                            while ((txt = sr.ReadLine()) != null)
                            {
                                if (_shouldStop)
                                    break;
                                if (txt.StartsWith("/*"))
                                {
                                    isComments = true;
                                }
                                else if (txt.Contains("--") && !txt.StartsWith("--"))
                                {
                                    // Keeps only the text before an inline "--", e.g. "SELECT 1 --
                                    // total" becomes "SELECT 1 ".
                                    txt = txt.Substring(0, txt.IndexOf("--"));
                                }

                                // These tests look at the untrimmed line, so an indented comment
                                // such as "  -- x" is first cut to blanks above and then appended
                                // as an empty line.
                                if (!txt.StartsWith("--") && !isComments && !string.IsNullOrEmpty(txt) && txt.Trim() != "GO")
                                {
                                    sb.Append(txt.Trim());
                                    // AppendLine writes Environment.NewLine, and the replacements
                                    // below expect it to be "\r\n".
                                    sb.AppendLine();
                                }

                                if (txt.Contains("*/"))
                                    isComments = false;
                            }
                            // Example: "INSERT A;\r\nSELECT 1;\r\n" becomes "INSERT A;$SELECT
                            // 1;$". Splitting on '$' gives "INSERT A;", "SELECT 1;" and a trailing
                            // empty piece, which is dropped. A '$' inside the script also splits it,
                            // which is what btnValidar_Click checks for.
                            string text = sb.ToString();
                            // The order matters. Statement ends are marked first, then the
                            // remaining line breaks become spaces, so each statement runs as one
                            // line. GO lines were left out while reading.
                            string textoSeparado = text.Replace(";\r\n", _Fim_Com_CharSeparador).Replace("; ", _Fim_Com_CharSeparador).Replace("\r\n", " ");
                            // Each piece keeps its semicolon. A semicolon followed by neither a
                            // line break nor a space, as in "A;B", does not split the text.
                            IList<string> arraycomandos = textoSeparado.Split(_scriptModel.CharBreakText).Where(c => !string.IsNullOrWhiteSpace(c)).ToList();

                            // ProgressFileValue rises only when a command succeeds, so a file with
                            // failed commands ends with the bar short of this maximum.
                            _scriptModel.ProgressFileMax = arraycomandos.Count;

                            foreach (string comando in arraycomandos)
                            {
                                if (_shouldStop)
                                    break;

                                // An exception from this open is not caught per command, so the
                                // outer catch logs it against the whole file.
                                if (cnn.State == ConnectionState.Closed)
                                    cnn.Open();

                                using (SqlCommand cmd = cnn.CreateCommand())
                                {
                                    cmd.CommandType = CommandType.Text;

                                    try
                                    {
                                        _scriptModel.StatusConexao = cnn.State.ToString();
                                        cmd.CommandText = comando;
                                        cmd.ExecuteNonQuery();
                                        _scriptModel.QueryExecutadas += 1;
                                        _scriptModel.ProgressFileValue += 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed command is logged with its file and text, and
                                        // the loop goes on with the next command.
                                        ErroVM erro = new ErroVM
                                        {
                                            Arquivo = nomearquivo,
                                            Mensagem = ex.Message,
                                            Script = comando
                                        };
                                        AdicionarErro(erro);
                                    }
                                }
                            }

                        }
                        // Reached whenever reading did not throw, including when a stop request
                        // ended the loops early, so that file still counts.
                        _scriptModel.QtdeArquivosExecutados += 1;
                    }
                    catch (Exception ex2)
                    {
                        // Opening or reading the file failed; Script is empty because no single
                        // command is to blame.
                        ErroVM erro2 = new ErroVM
                        {
                            Arquivo = nomearquivo,
                            Mensagem = ex2.Message,
                            Script = string.Empty
                        };
                        AdicionarErro(erro2);
                    }

                }

                // Closing before the using block ends lets the status shown read Closed.
                cnn.Close();
                _scriptModel.StatusConexao = cnn.State.ToString();
            }

            _scriptModel.NomeArquivoEmExecucao = string.Empty;
            // Counts only successful commands and processed files, e.g. 3 files with 10 commands
            // and 2 failures report 8 and 3.
            string msg = string.Format("Scritps executados com sucesso: {0}.\r\n Arquivos executados: {1}",
                _scriptModel.QueryExecutadas.ToString(),
                _scriptModel.QtdeArquivosExecutados.ToString());

            ExibirMessageBox(msg);
            _scriptModel.Resultado = msg;
            _scriptModel.IsBusy = false;
        }

        private void ExibirMessageBox(string mensagem)
        {
            // BeginInvoke posts the box without waiting, so the worker is never held up by a
            // dialog the user has not closed yet.
            this.Dispatcher.BeginInvoke((Action)(() => { MessageBox.Show(mensagem); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void AdicionarErro(ErroVM erroVM)
        {
            // WPF views bound to an ObservableCollection do not accept changes made from another
            // thread, so the add is marshalled. Invoke blocks the worker until the add has run on
            // the UI thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { _scriptModel.LogErros.Add(erroVM); }));
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            _scriptModel.LogErros.Clear();
            lvwScripts.ItemsSource = null;
            _scriptModel.StatusConexao = "Aguardando";
            _scriptModel.Resultado = string.Empty;
            _scriptModel.NomeArquivoEmExecucao = string.Empty;
            _scriptModel.QtdeArquivosExecutados = 0;
            _scriptModel.QueryExecutadas = 0;
        }

        private void btnValidar_Click(object sender, RoutedEventArgs e)
        {
            _scriptModel.LogErros.Clear();
            var _files = (IList<string>)lvwScripts.ItemsSource;
            if (_files != null && _files.Count > 0)
            {
                // This thread is local, not the _thr field, so btnAbort_Click does not wait for
                // validation.
                Thread _thr = new Thread(ValidarListaScripts);
                _thr.IsBackground = true;
                _thr.SetApartmentState(ApartmentState.STA);
                _thr.Start();
            }
            else
            {
                MessageBox.Show("Selecione algum script.");
            }
        }

        private void ValidarListaScripts()
        {
            var _files = (IList<string>)this.Dispatcher.Invoke(() => lvwScripts.ItemsSource);
            foreach (string filename in _files)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        //verifica se o caractere é valido
                        var conteudo = sr.ReadToEnd();
                        // The executor splits commands on this character, so one inside a string
                        // literal would cut a statement apart; such files are logged as
                        // "Inválido".
                        var contemSeparador = conteudo.Contains(_scriptModel.CharBreakText);
                        if (contemSeparador)
                        {
                            ErroVM erro = new ErroVM
                            {
                                Arquivo = filename,
                                Mensagem = "Inválido",
                                Script = string.Empty
                            };
                            AdicionarErro(erro);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    ErroVM erro2 = new ErroVM
                    {
                        Arquivo = filename,
                        Mensagem = ex2.Message,
                        Script = string.Empty
                    };
                    AdicionarErro(erro2);
                }
            }
            // The success box appears only when no file was logged as invalid or unreadable.
            if (_scriptModel.LogErros.Count == 0)
            {
                ExibirMessageBox("Scripts válidos.");
            }
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            // The UI waits until the worker sees the flag at its next check, and meanwhile runs the
            // worker's pending Dispatcher calls, so that neither waits on the other.
            _shouldStop = true;
            if (_thr != null)
                while (!_thr.Join(50))
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, EmptyDelegate);
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens a separate connection on the UI thread, so the window stops responding until Open
        /// returns or fails. It then shows the state name, e.g. Open, or the error message.
        /// </summary>
        private void btnTesteConexao_Click(object sender, RoutedEventArgs e)
        {
            using (SqlConnection cnn = new SqlConnection())
            {
                try
                {
                    cnn.ConnectionString = _scriptModel.ConnectionString;
                    cnn.Open();
                    ExibirMessageBox(cnn.State.ToString());
                }
                catch (Exception exao)
                {
                    ExibirMessageBox(exao.Message);
                }
                finally
                {
                    cnn.Close();
                }
            }
        }
        private void ctxVisualizar_Click(object sender, RoutedEventArgs e)
        {
            // -1 means no row is selected; otherwise the index picks the same position in
            // LogErros.
            int index = lvwErros.SelectedIndex;
            if (index > -1)
            {
                var arquivo = _scriptModel.LogErros[index];
                var win = new ViewScript(arquivo);
                win.ShowDialog();
            }
        }

    }
}
