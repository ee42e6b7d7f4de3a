// Substituto (stand-in) do X509Certificate2UI do System.Security, cujo SelectFromCollection
// lança NotImplementedException no Mono. Compilado no DalraLin apenas fora do Windows:
// um diálogo do Windows Forms que lista os certificados e devolve o escolhido.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection escolhidos = new X509Certificate2Collection();

            using (Form dialogo = new Form())
            {
                dialogo.Text = title;
                dialogo.Width = 700;
                dialogo.Height = 320;

                Label mensagem = new Label();
                mensagem.Text = message;
                mensagem.Dock = DockStyle.Top;

                ListView lista = new ListView();
                lista.View = View.Details;
                lista.FullRowSelect = true;
                // The stub ignores selectionFlag and lets only one certificate be chosen, whereas
                // the System.Security dialog allows several with X509SelectionFlag.MultiSelection.
                lista.MultiSelect = false;
                lista.HideSelection = false;
                lista.Dock = DockStyle.Fill;
                lista.Columns.Add("Emitido para", 360);
                lista.Columns.Add("Número de série", 310);
                foreach (X509Certificate2 certificado in certificates)
                {
                    lista.Items.Add(new ListViewItem(new string[] { certificado.Subject, certificado.SerialNumber }));
                }
                if (lista.Items.Count > 0)
                {
                    lista.Items[0].Selected = true;
                }

                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Dock = DockStyle.Right;

                Button cancelar = new Button();
                cancelar.Text = "Cancelar";
                cancelar.DialogResult = DialogResult.Cancel;
                cancelar.Dock = DockStyle.Right;

                Panel botoes = new Panel();
                botoes.Height = 30;
                botoes.Dock = DockStyle.Bottom;
                botoes.Controls.Add(ok);
                botoes.Controls.Add(cancelar);

                dialogo.Controls.Add(lista);
                dialogo.Controls.Add(mensagem);
                dialogo.Controls.Add(botoes);
                dialogo.AcceptButton = ok;
                dialogo.CancelButton = cancelar;

                if (dialogo.ShowDialog() == DialogResult.OK && lista.SelectedIndices.Count > 0)
                {
                    escolhidos.Add(certificates[lista.SelectedIndices[0]]);
                }
            }

            return escolhidos;
        }
    }
}
