/*
 * Window that shows the program version in its label and closes when its button is clicked.
 */
using System.Windows;

namespace GuitarationCreator
{
    /// <summary>
    /// VersionDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionDialog : Window
    {
        public VersionDialog()
        {
            InitializeComponent();
            // Read once at construction, so later changes to the version value don't update an
            // open dialog.
            label1.Content = "Guitaration Creator Ver." + MainWindow.GLOBAL.ver;
        }

        private void button1_Click(object sender, RoutedEventArgs e)//OKボタンを押したときのイベントハンドラ
        {
            this.Close();
        }
    }
}
