/*
 * Window that only loads its XAML layout and closes itself when button1 is clicked.
 */
using System.Windows;

namespace GuitarationCreator
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)//OKボタンを押したときのイベントハンドラ
        {
            this.Close();
        }
    }
}
