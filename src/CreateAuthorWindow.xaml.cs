/*
 * Dialog that builds a new Author from the name box and the password box, and adds it to the
 * engine's Authors collection when Create is clicked. Cancel closes the dialog without creating
 * anything.
 */
using System.Windows;
using Technewlogic.ObjectLounge;
using GettingStartedDemo.DomainModel;

namespace GettingStartedDemo
{
    public partial class CreateAuthorWindow : Window
    {
        readonly Engine<DomainModelContext> _engine;

        public CreateAuthorWindow(Engine<DomainModelContext> engine)
        {
            _engine = engine;
            InitializeComponent();
            tbName.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var newAuthor = _engine.CreateInstance<Author>();
            newAuthor.Name = tbName.Text;
            // Only the result of PasswordHash.Create is kept on the author, never the typed
            // password text.
            newAuthor.Password = PasswordHash.Create(tbNewPassword.Password);
            _engine.ApplicationContext.Authors.Add(newAuthor);
            Close();
        }
    }
}
