/*
 * One logged error: script file, error message and failing command text.
 */
namespace RunScript
{
    public class ErroVM
    {
        public string Arquivo { get; set; }
        public string Mensagem { get; set; }
        public string Script { get; set; }
    }
}
