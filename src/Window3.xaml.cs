/*
 * Small dialog window whose two button handlers both just close it, while its radio button handler
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace GuitarationCreator
{
    /// <summary>
    /// Window3.xaml の相互作用ロジック
    /// </summary>
    public partial class Window3 : Window
    {
        public Window3()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)//閉じるボタン
        {
            //閉じる
            this.Close();
        }

        private void button1_Click_1(object sender, RoutedEventArgs e)//OKボタンを押したときのイベントハンドラ
        {
            this.Close();
        }

        /// <summary>
        /// Left empty, so checking the radio button has no effect.
        /// </summary>
        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
