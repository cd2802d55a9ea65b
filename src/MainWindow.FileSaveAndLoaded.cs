/*
 * Handles the document's save commands and the main window's first-time setup. An empty
 * GLOBAL.FileName marks a document that has never been saved, and in that case Save behaves like
 * Save As. Both commands then call savefile, store the chosen path, clear GLOBAL.MustSave and call
 * ChangeTitle. Window_Loaded fills GLOBAL with eight 4/4 measures and derives each measure's
 * cumulative Y position. From those positions it draws the column rectangles, vertical lines,
 * subdivision lines, labels and measure lines, and it wires up the right-click menus. Finally it
 * awaits a version text over HTTP and offers to open a download page when that text differs from
 * GLOBAL.ver.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using System.IO;                //ファイル操作系
using System.ComponentModel;    //ソート系
using System.Net;               //ネット通信系
using System.Threading.Tasks;
using Microsoft.Win32;          //ファイルダイアログ

namespace GuitarationCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {

        //[ファイル 上書き保存]
        private void FileSaveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            //新規ファイルの場合（[ファイル 名前を付けて保存]を自動的に実行する）
            if (GLOBAL.FileName.CompareTo("") == 0)
            {
                // This is reached only when GLOBAL.FileName is empty, so the suggested name comes
                // from the music text box, or "Document" when that box is empty.
                SaveFileDialog sfd = new SaveFileDialog();

                //空の場合は[Document]で、書かれていた場合はそれを名前に
                if (music.Text.CompareTo("") == 0)
                {
                    sfd.FileName = "Document";
                }
                else
                {
                    sfd.FileName = music.Text;
                }

                //gcf（Guitaration Creator File）に保存するように促す
                sfd.DefaultExt = ".gcf";
                sfd.Filter = "Guitaration Creator Files |*.gcf";


                //保存をクリックした場合採譜状況を保存し
                //名前やセーブ状況、タイトルを更新する（保存せずやめましたorz対策)
                if (sfd.ShowDialog() == true)
                {
                    // Cancelling the dialog skips all four steps, leaving GLOBAL.FileName empty
                    // and GLOBAL.MustSave unchanged.
                    savefile(sfd.FileName);
                    GLOBAL.FileName = sfd.FileName;
                    GLOBAL.MustSave = 0;
                    ChangeTitle();
                }
            }
            //新規ファイルでない場合
            else
            {
                // A known path is overwritten without showing any dialog.
                savefile(GLOBAL.FileName);
                GLOBAL.MustSave = 0;
                ChangeTitle();
            }
        }
        #region File [名前を付けて保存]メニューの項目 - CanExecute
        //上に同じ
        private void FileSaveAsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike Save, this always shows the dialog; it suggests the current path when one
            // exists, otherwise the music text or "Document".
            SaveFileDialog sfd = new SaveFileDialog();

            if (GLOBAL.FileName.CompareTo("") == 0)
            {
                if (music.Text.CompareTo("") == 0)
                {
                    sfd.FileName = "Document";
                }
                else
                {
                    sfd.FileName = music.Text;
                }
            }
            else
            {
                sfd.FileName = GLOBAL.FileName;
            }

            sfd.DefaultExt = ".gcf";
            sfd.Filter = "Guitaration Creator Files |*.gcf";

            if (sfd.ShowDialog() == true)
            {
                // The sequence is the same as in the Save handler, so cancelling keeps the
                // previous path and save state.
                savefile(sfd.FileName);
                GLOBAL.FileName = sfd.FileName;
                GLOBAL.MustSave = 0;
                ChangeTitle();
            }
        }
        #endregion

        #region File [ソフトを終了]メニューの項目 - CanExecute
        //ソフトを終了する
        private void FileCloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Close raises the window's Closing event, so any handler attached there runs before
            // the window goes away.
            Close();
        }
        #endregion

        #region File [ファイル操作]メニューの項目 - CanExecute
        //常に（キー1回等に）変更可能とする（Enableとする）
        private void FileCommandsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // This CanExecute is shared by the file commands; setting it to true unconditionally
            // keeps them enabled whatever the document state.
            e.CanExecute = true;
        }
        #endregion


        //キー・小節線
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //小節線分割数初期値
            GLOBAL.SmallBarDis = 4;

            //ノーツのNoteの値を初期化
            GLOBAL.noteRectIndex = 0;
            GLOBAL.MaxnoteRectIndex = 0;
            GLOBAL.noteRectNum = 0;


            //メニューを出す前のメインモードは0
            GLOBAL.MODE = 0;

            //右クリックに出てくるメニューのテキスト
            GLOBAL.menuItemLong.Header = "LongNoteの追加・変更";
            GLOBAL.menuItemChange.Header = "小節線長の変更";
            GLOBAL.menuItemChange2.Header = "小節線長の変更";

            //右クリックに出てくるメニューの項目（複数を出すようにと、2つに分ける）
            GLOBAL.menuListBox.Items.Add(GLOBAL.menuItemLong);
            // menuListBox offers both the long-note item and the bar-length item, while menuBack,
            // attached to canvas2 below, offers only a bar-length item; both menus start disabled
            // and hidden.
            GLOBAL.menuListBox.Items.Add(GLOBAL.menuItemChange);

            //右クリックにメニューを出させないように、かつ見えないようにする
            GLOBAL.menuListBox.IsEnabled = false;
            GLOBAL.menuListBox.Visibility = System.Windows.Visibility.Hidden;

            //右クリックから出る項目内容を登録する
            GLOBAL.menuItemLong.Click += new RoutedEventHandler(InputLong);
            // The bar-length items in both menus call the same ChangeBar handler.
            GLOBAL.menuItemChange.Click += new RoutedEventHandler(ChangeBar);

            GLOBAL.menuBack.Items.Add(GLOBAL.menuItemChange2);
            GLOBAL.menuBack.IsEnabled = false;
            GLOBAL.menuBack.Visibility = System.Windows.Visibility.Hidden;

            GLOBAL.menuItemChange2.Click += new RoutedEventHandler(ChangeBar);

            canvas2.ContextMenu = GLOBAL.menuBack;

            //各ライン情報を初期化する

            int i;
            string s;

            // Eight measures are set up, so every per-measure GLOBAL array is filled for indices 0
            // to 7.
            for (i = 0; i < 8; i++)
            {
                //分子分母を4/4とする
                GLOBAL.LinePos[i].Bunshi = 4;
                GLOBAL.LinePos[i].Bunbo = 4;


                //分子分母から小節線の数を決める - 初期値4 4
                GLOBAL.SmallBarNum[i] = ((int)(((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo) * GLOBAL.SmallBarDis));
                // The count is truncated to an integer: 4/4 with SmallBarDis 4 gives 4, 3/4 gives
                // 3, and 3/8 gives 1.5, stored as 1.
                GLOBAL.MaxSmallBarNum[i] = GLOBAL.SmallBarNum[i];


                //小節線描画限界より多い場合は描画可能にし、少ない場合は限界値分配列を
                if (GLOBAL.SmallBarNum[i] > THRESHOLD)
                {
                    // The line array gets whichever is larger, the subdivision count or THRESHOLD,
                    // so 4 subdivisions under a larger THRESHOLD still get THRESHOLD slots.
                    GLOBAL.SmallBar[i] = new Line[GLOBAL.SmallBarNum[i]];
                }
                else
                {
                    GLOBAL.SmallBar[i] = new Line[THRESHOLD];
                }


                //ノーツ構造体のインスタンスを生成（よくわかんないけどエラー吐いた）
                GLOBAL.noteInfo[i] = new MainWindow.NOTEINFO[16];

                //各ライン16拍分のノーツを置ける場所を確保する
                GLOBAL.noteNum1Bar[i] = 0;

                //前回位置記憶変数にダミー値を記憶させる（初回削除時バグ対策）
                GLOBAL.NotePosCep[i].cep2 = 64;
                GLOBAL.NotePosCep[i].cep3 = 3;
            }

            int j, k;


            // Pos is the cumulative Y of each measure's closing line, with the multiplication done
            // before the division by Bunbo. With 4/4 everywhere, Pos[0] is BarDistance, Pos[1] is
            // 2×BarDistance, and so on up to Pos[7] at 8×BarDistance.
            GLOBAL.LinePos[0].Pos = GLOBAL.BarDistance * GLOBAL.LinePos[0].Bunshi / GLOBAL.LinePos[0].Bunbo;


            //2つめ以降はひとつ上の情報が要るので別途
            for (k = 1; k < 8; k++)
            {
                GLOBAL.LinePos[k].Pos = GLOBAL.LinePos[k - 1].Pos + GLOBAL.BarDistance * GLOBAL.LinePos[k].Bunshi / GLOBAL.LinePos[k].Bunbo;
            }

            //canvasの長さを決める
            double canvasLength = GLOBAL.BarDistance + GLOBAL.LinePos[7].Pos;
            // One extra BarDistance is added below the last measure line, so with the defaults the
            // height is 9×BarDistance.
            canvas2.Height = canvasLength;


            // Ten 30-wide columns span x from 0 to 300, matching the 300-wide horizontal lines
            // drawn later.
            GLOBAL.tateRect[0] = DrawRectangle(0, 0, 30, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 20)), 0);
            GLOBAL.tateRect[1] = DrawRectangle(30, 0, 60, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 0, 0)), 0);
            GLOBAL.tateRect[2] = DrawRectangle(60, 0, 90, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 20, 0)), 0);
            GLOBAL.tateRect[3] = DrawRectangle(90, 0, 120, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 20)), 0);
            GLOBAL.tateRect[4] = DrawRectangle(120, 0, 150, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 0)), 0);
            GLOBAL.tateRect[5] = DrawRectangle(150, 0, 180, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 0, 20)), 0);
            GLOBAL.tateRect[6] = DrawRectangle(180, 0, 210, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(5, 0, 5)), 0);
            GLOBAL.tateRect[7] = DrawRectangle(210, 0, 240, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 20, 0)), 0);
            GLOBAL.tateRect[8] = DrawRectangle(240, 0, 270, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 0, 0)), 0);
            GLOBAL.tateRect[9] = DrawRectangle(270, 0, 300, canvasLength, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 20)), 0);


            //白線の描画
            GLOBAL.tateLine[0] = DrawLine(30, 0, 30, canvasLength - GLOBAL.BarDistance, 2, 2);
            // The lines at x 30 and 210 get 2 as the fifth argument instead of 0.5, and the loop
            // skips indices 0 and 6 so they are not drawn again. Index j always sits at x
            // (j+1)×30, so the nine lines cover x 30 to 270.
            GLOBAL.tateLine[6] = DrawLine(210, 0, 210, canvasLength - GLOBAL.BarDistance, 2, 2);
            for (j = 0; j < 9; j++)
            {
                if (j == 0 || j == 6) continue;
                GLOBAL.tateLine[j] = DrawLine((j + 1) * 30, 0, (j + 1) * 30, canvasLength - GLOBAL.BarDistance, 0.5, 2);
            }


            //小節線情報を考慮して、絶対描画位置を決定する

            //i:ライン数 j:現在描画している小節線
            for (i = 0; i < 8; i++)
            {
                // The bound recomputes the same value stored in GLOBAL.SmallBarNum[i], so j stays
                // within the array allocated above.
                for (j = 0; j < (int)(((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo) * GLOBAL.SmallBarDis); j++)
                {
                    // Measure 0 starts at y 0, so its line offsets are measured from the top;
                    // later measures add the same offsets to the previous measure's Pos.
                    if (i == 0)
                    {
                        //1番めの小節線はLinePos[0].PosだけYが与えられているが、他はそうではないため
                        //別途用意しないと４/8等で描画がおかしくなる
                        k = GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);

                        //4分線のみ濃くする
                        if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0)
                        {
                            // The spacing uses integer division: BarDistance 100 with SmallBarDis
                            // 4 puts lines at 25, 50, 75 and 100, and the last one coincides with
                            // the measure line. With SmallBarDis 4 the modulo divisor is 1, so
                            // every line takes 0.5; with 16 the divisor is 4, so every fourth line
                            // does. A SmallBarDis below 4 makes the divisor 0, which throws
                            // DivideByZeroException.
                            GLOBAL.SmallBar[i][j] = DrawLine(0, k, 300, k, 0.5, 2);
                        }
                        else
                        {
                            GLOBAL.SmallBar[i][j] = DrawLine(0, k, 300, k, 0.15, 2);
                        }
                    }

                    else
                    {
                        //2番目以降は「小節線描画開始地点」と、小節線の間隔から
                        //描画位置を決めることができる
                        k = GLOBAL.LinePos[i - 1].Pos + GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);

                        //同上
                        if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0)
                        {
                            // This is the same weighting as for measure 0, but offset from the
                            // previous measure's closing line.
                            GLOBAL.SmallBar[i][j] = DrawLine(0, k, 300, k, 0.5, 2);
                        }
                        else
                        {
                            GLOBAL.SmallBar[i][j] = DrawLine(0, k, 300, k, 0.15, 2);
                        }
                    }
                }
            }

            //ラベル......「000」とか。。。
            //Y座標=小節線描画開始地点 - 半分の小節線の間隔
            for (i = 0; i < 8; i++)
            {
                // Labels are zero-padded to three digits, so measure 3 becomes "003" by inserting
                // "3" after "00".
                if (i < 10)
                {
                    s = "00";
                    //000番目開始なので、0が2つ必要
                    s = s.Insert(2, i.ToString());
                }
                else if (i < 100)
                {
                    s = "0";

                    //00番目開始なので、0が1つ必要
                    s = s.Insert(1, i.ToString());
                }
                else
                {
                    s = i.ToString();
                }

                // The text is placed at the measure's vertical midpoint minus 40: with 4/4 and
                // BarDistance 100, measure 1 is drawn at 100 + 50 − 40 = 110.
                if (i == 0)
                {
                    //最初の小節線だけは0が始点となる（所得なので代入）
                    GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[0].Pos / 2 - 40, s, 60, 0.05, System.Windows.Media.Brushes.White, 1);
                }
                else
                {
                    //2番目以降は一つ上の線が起点となる（ラベルは小節線間の中間に書かれる）
                    GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[i - 1].Pos + (GLOBAL.LinePos[i].Pos - GLOBAL.LinePos[i - 1].Pos) / 2 - 40, s, 60, 0.05, System.Windows.Media.Brushes.White, 1);
                }

                //小節線の描画 長さ・色は定数（2 white）
                GLOBAL.Bar[i] = DrawLine(0, GLOBAL.LinePos[i].Pos, 300, GLOBAL.LinePos[i].Pos, 2, 2);
            }


            // The right-click press and release on mousechase go to separate handlers.
            mousechase.MouseRightButtonDown += new MouseButtonEventHandler(onMouseChaseRClickDown);
            mousechase.MouseRightButtonUp += new MouseButtonEventHandler(onMouseChaseRClickUp);

            //保存を求めず、ウインドウタイトルを更新する
            GLOBAL.MustSave = 0;
            // Setup counts as no edit, so MustSave is cleared before the title is refreshed.
            ChangeTitle();

            //更新情報を拾う
            string version = "";

            try
            {
                WebRequest req = WebRequest.Create("http://downloads.example/srp/sim/creator/ver.txt");
                // The blocking GetResponse runs on a pool thread and is awaited, so the window
                // stays responsive during the request and execution resumes on the UI thread
                // afterwards.
                WebResponse wr = await Task.Run(() => req.GetResponse());

                Stream stream = wr.GetResponseStream();

                // GetResponseStream can be null here, and then version stays empty, which still
                // differs from GLOBAL.ver unless that is empty too.
                if (stream != null)
                {
                    // The whole body is decoded as Shift_JIS and read in one go.
                    StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("Shift_JIS"));
                    version = sr.ReadToEnd();
                    stream.Close();
                }

                wr.Close();
            }
            catch (WebException)
            {
                //通信できない場合は確認しない
                return;
            }

            // The comparison is made on the full body exactly as read, with no trimming, so any
            // difference at all shows the prompt.
            if (version != GLOBAL.ver)
            {
                //ダイアログの設定
                MessageBoxButton btn = MessageBoxButton.YesNo;
                //ダイアログのアイコン
                MessageBoxImage icon = MessageBoxImage.Exclamation;
                //メッセージボックスを表示
                string s1 = "最新バージョン(" + version + ")が公開されています" + "\n" + "ダウンロードページに移動しますか？" + "\n" + "(現バージョンは" + GLOBAL.ver;
                MessageBoxResult result = MessageBox.Show(s1, "最新バージョンの確認", btn, icon);

                // 何が選択されたか調べる
                switch (result)
                {
                    //Yesなら...
                    case MessageBoxResult.Yes:
                        // Only Yes acts, opening the download page with the system's default
                        // handler; No just dismisses the prompt.
                        System.Diagnostics.Process.Start("http://downloads.example/srp/sim/creator/");
                        break;
                    //Noなら...
                    case MessageBoxResult.No:
                        //終了する
                        break;
                }
            }
        }
    }
}
