/*
 * Shows one logged error in a dialog: its file, its message, and the failing command in a flow
 * document reader.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RunScript
{
    public partial class ViewScript : Window
    {
        /// <summary>
        /// Abre uma janela para visualizar o erro
        /// </summary>
        public ViewScript(ErroVM erro)
        {
            InitializeComponent();
            lblArquivo.Content = erro.Arquivo;
            txtblkErro.Text = erro.Mensagem;
            Paragraph paragraph = new Paragraph();
            // Script is empty for file-level errors, which leaves the reader blank.
            paragraph.Inlines.Add(erro.Script);
            FlowDocument myFlowDoc = new FlowDocument(paragraph);
            FlowDocReader.Document = myFlowDoc;
        }
    }
}
