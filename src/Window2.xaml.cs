/*
 * Window whose logic is limited to building its XAML-defined controls and closing when button1 is
 * clicked.
 */
using System.Windows;

namespace GuitarationCreator
{
    /// <summary>
    /// Window2.xaml の相互作用ロジック
    /// </summary>
    public partial class Window2 : Window
    {
        public Window2()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)//OKボタンを押したときのイベントハンドラ
        {
            this.Close();
        }
    }
}
