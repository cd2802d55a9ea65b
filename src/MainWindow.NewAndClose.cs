/*
 * Wires the Save command and the window's Closing event, and resets the shared GLOBAL score state
 * when a new file is started. The closing handler and the new-file handler both read
 * GLOBAL.MustSave as the unsaved-changes flag. Saving goes through savefile, either to
 * GLOBAL.FileName or to a path chosen in a SaveFileDialog. A new file clears the per-bar arrays
 * and hides old shapes, then rebuilds eight 4/4 bars and resizes canvas2 and the vertical guides.
 * It then creates sub-lines, bar lines and labels through DrawLine and DrawText, blanks the
 * metadata fields, and clears MustSave before ChangeTitle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using WF = System.Windows.Forms;
using Microsoft.Win32;

namespace GuitarationCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Smallest length of each bar's SmallBar array; a bar gets a longer array only when it
        /// needs more than 64 sub-lines.
        /// </summary>
        const int THRESHOLD = 64;

        public MainWindow()
        {
            InitializeComponent();                  // initializeComponentメソッドの呼び出し

            //デリゲートハンドラの登録
            CommandBinding binding = new CommandBinding(ApplicationCommands.Save);
            // The Save command (Ctrl+S in WPF) is routed through this window's CommandBindings to
            // binding_CanExecute and binding_Executed.
            binding.CanExecute += new CanExecuteRoutedEventHandler(binding_CanExecute);
            binding.Executed += new ExecutedRoutedEventHandler(binding_Executed);
            this.CommandBindings.Add(binding);

            //その他処理
            Canvas c = new Canvas();
            c.Height = GLOBAL.BarDistance * 9;
            c.Width = 500;
            ScrollViewer sc = new ScrollViewer();
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            sc.Content = c;

            // Hooking Closing lets the handler keep the window open by setting e.Cancel.
            Closing += MainWindow_Closing;
  
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // flag means 1 = save then close, 0 = close without saving, -1 = stay open; when
            // MustSave is not 1 it is forced to 0, so nothing is asked.
            int flag = 1;
            if (GLOBAL.MustSave == 1)
            {
                System.Windows.MessageBoxResult result;
                result = System.Windows.MessageBox.Show("内容を保存しますか？", "確認", System.Windows.MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                switch (result)
                {
                    case MessageBoxResult.Yes: flag = 1; break;
                    case MessageBoxResult.No: flag = 0; break;
                    case MessageBoxResult.Cancel: flag = -1; break;
                }
            }
            else
            {
                flag = 0;
            }

            if (flag == 1)
            {
                // With no file name recorded yet, the user must pick a path; cancelling that
                // dialog keeps the window open so the unsaved work survives.
                if (GLOBAL.FileName.CompareTo("") == 0)
                {
                    SaveFileDialog sfd = new SaveFileDialog();

                    // The suggested file name is the music field's text, or "Document" when it is
                    // empty.
                    if (music.Text.CompareTo("") == 0)
                    {
                        sfd.FileName = "Document";
                    }
                    else
                    {
                        sfd.FileName = music.Text;
                    }
                    sfd.DefaultExt = ".gcf";
                    sfd.Filter = "Guitaration Creator Files |*.gcf";

                    bool? result = sfd.ShowDialog();

                    // ShowDialog returns bool?, and only true means a path was accepted.
                    if (result == true && result != null)
                    {
                        savefile(sfd.FileName);
                        e.Cancel = false;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    // An already named document is overwritten in place without asking.
                    savefile(GLOBAL.FileName);
                    e.Cancel = false;
                }
            }
            else if (flag == 0)
            { 
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        //新規ファイル
        private void FileNewCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Here the question is whether to discard, so only Yes resets; No and Cancel both set
            // 0 and leave the data untouched, while an unmodified document resets without asking.
            int flag = 1;

            if (GLOBAL.MustSave == 1)
            {
                System.Windows.MessageBoxResult result;
                string message = "編集中のデータがあります。\n内容を破棄してもよろしいでしょうか？";
                string title = "確認";
                System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.YesNoCancel;
                MessageBoxImage image = MessageBoxImage.Exclamation;

                result = System.Windows.MessageBox.Show(message, title, button, image);

                switch (result)
                {
                    case MessageBoxResult.Yes: flag = 1; break;
                    case MessageBoxResult.No: flag = 0; break;
                    case MessageBoxResult.Cancel: flag = 0; break;
                }
            }

            if (flag == 1)
            {
                // This first pass uses the old MaxLineNum and per-bar counts to hide every
                // existing shape and clear note records, before those counts are overwritten
                // below.
                for (int i = 0; i < GLOBAL.MaxLineNum; i++)
                {
                    for (int j = 0; j < GLOBAL.SmallBarNum[i]; j++)
                    {
                        GLOBAL.SmallBar[i][j].Visibility = Visibility.Collapsed;
                    }

                    for (int j = 0; j < GLOBAL.noteNum1Bar[i]; j++)
                    {
                        GLOBAL.noteInfo[i][j].bpm = 0;
                        GLOBAL.noteInfo[i][j].LongLength = 0;
                        GLOBAL.noteInfo[i][j].note = 0;
                        GLOBAL.noteInfo[i][j].pos = 0;

                        GLOBAL.noteInfo[i][j].bpmIndex = -1;
                        GLOBAL.noteInfo[i][j].rIndex = -1;
                        GLOBAL.noteInfo[i][j].gIndex = -1;
                        GLOBAL.noteInfo[i][j].bIndex = -1;
                        GLOBAL.noteInfo[i][j].yIndex = -1;
                        GLOBAL.noteInfo[i][j].pIndex = -1;
                        GLOBAL.noteInfo[i][j].opIndex = -1;
                        GLOBAL.noteInfo[i][j].w1Index = -1;
                        GLOBAL.noteInfo[i][j].w2Index = -1;
                        GLOBAL.noteInfo[i][j].w3Index = -1;
                    }

                    GLOBAL.LinePos[i].Bunbo = 4;
                    GLOBAL.LinePos[i].Bunshi = 4;
                    GLOBAL.LinePos[i].Pos = 0;
                    GLOBAL.Bar[i].Visibility = System.Windows.Visibility.Collapsed;
                    GLOBAL.LineLabel[i].Visibility = System.Windows.Visibility.Collapsed;

                    // SmallBarDis is the sub-line count of a full 4/4 bar, matching the formula
                    // used further down.
                    GLOBAL.SmallBarNum[i] = GLOBAL.SmallBarDis;
                    GLOBAL.MaxSmallBarNum[i] = GLOBAL.SmallBarDis;
                    GLOBAL.noteNum1Bar[i] = 0;

                    GLOBAL.NotePosCep[i].cep2 = 64;
                    GLOBAL.NotePosCep[i].cep3 = 3;
                }

                // Note rectangles are hidden up to noteRectIndex, and then all note counters
                // restart at zero.
                for (int i = 0; i < GLOBAL.noteRectIndex; i++)
                {
                    GLOBAL.note[i].Visibility = System.Windows.Visibility.Collapsed;
                }

                GLOBAL.noteRectNum = 0;
                GLOBAL.noteRectIndex = 0;
                GLOBAL.MaxnoteRectIndex = 0;

                // A new document always starts with eight lines.
                GLOBAL.MaxLineNum = 8;


                for (int i = 0; i < 8; i++)
                {
                    GLOBAL.LinePos[i].Bunshi = 4;
                    GLOBAL.LinePos[i].Bunbo = 4;
                    // Sub-lines = Bunshi / Bunbo * SmallBarDis, computed in double so that, say,
                    // 3/4 with SmallBarDis 16 gives 12 instead of 0 from integer division.
                    GLOBAL.SmallBarNum[i] = (int)((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo * GLOBAL.SmallBarDis);
                    GLOBAL.MaxSmallBarNum[i] = GLOBAL.SmallBarNum[i];
                    // The array length is the larger of SmallBarNum and THRESHOLD.
                    if (GLOBAL.SmallBarNum[i] > THRESHOLD)
                    {
                        GLOBAL.SmallBar[i] = new System.Windows.Shapes.Line[GLOBAL.SmallBarNum[i]];
                    }
                    else
                    {
                        GLOBAL.SmallBar[i] = new System.Windows.Shapes.Line[THRESHOLD];
                    }
                    // Each bar gets a fresh 16-slot note array, replacing the one cleared above.
                    GLOBAL.noteInfo[i] = new NOTEINFO[16];
                    GLOBAL.noteNum1Bar[i] = 0;

                    GLOBAL.NotePosCep[i].cep2 = 64;
                    GLOBAL.NotePosCep[i].cep3 = 3;
                }

                // Pos is the cumulative lower edge of each bar; with 4/4 everywhere, each bar adds
                // one BarDistance, so Pos[i] = (i + 1) * BarDistance.
                GLOBAL.LinePos[0].Pos = GLOBAL.BarDistance * GLOBAL.LinePos[0].Bunshi / GLOBAL.LinePos[0].Bunbo;
                for (int i = 1; i < 8; i++)
                {
                    GLOBAL.LinePos[i].Pos = GLOBAL.LinePos[i - 1].Pos + GLOBAL.BarDistance * GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo;
                }
                // One extra BarDistance below the end of bar 7 gives 9 * BarDistance, the same
                // height the constructor used for its canvas.
                double MaxlineHeight = GLOBAL.BarDistance + GLOBAL.LinePos[7].Pos;

                //キャンバスの大きさを変更
                canvas2.Height = MaxlineHeight;

                // Up to 10 tateRect and 9 tateLine entries are stretched, and null ones are
                // skipped; the lines stop at LinePos[7].Pos, one BarDistance above the canvas
                // bottom.
                for (int i = 0; i < 10; i++)
                {
                    if (GLOBAL.tateRect[i] != null)
                    {
                        GLOBAL.tateRect[i].Height = MaxlineHeight;
                    }
                }

                for (int i = 0; i < 9; i++)
                {
                    if (GLOBAL.tateLine[i] != null)
                    {
                        GLOBAL.tateLine[i].Y2 = MaxlineHeight - GLOBAL.BarDistance;
                    }
                }

                //小節線描画
                int y;
                for (int i = 0; i < 8; i++)
                {
                    // The bound repeats the SmallBarNum formula from the loop above.
                    for (int j = 0; j < (int)((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo * GLOBAL.SmallBarDis); j++)
                    {
                        if (i == 0)
                        {
                            // Sub-line j sits (j + 1) spacings below the top of its bar, with
                            // spacing BarDistance / SmallBarDis in integer division. Every
                            // (SmallBarDis / 4)-th line, for example every 4th when SmallBarDis is
                            // 16, gets 0.5 instead of 0.15 as its fifth argument.
                            y = GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);
                            if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0)
                            {
                                GLOBAL.SmallBar[i][j] = DrawLine(0, y, 300, y, 0.5, 2);
                            }
                            else
                            {
                                GLOBAL.SmallBar[i][j] = DrawLine(0, y, 300, y, 0.15, 2);
                            }
                        }
                        else
                        {
                            // Later bars are offset by the end Pos of the previous bar.
                            y = GLOBAL.LinePos[i - 1].Pos + GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);
                            if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0)
                            {
                                GLOBAL.SmallBar[i][j] = DrawLine(0, y, 300, y, 0.5, 2);
                            }
                            else
                            {
                                GLOBAL.SmallBar[i][j] = DrawLine(0, y, 300, y, 0.15, 2);
                            }
                        }
                    }
                }

                string num;
                // Each label is the line index padded to three digits, so 7 becomes "007".
                for (int i = 0; i < 8; i++)
                {
                    if (i < 10)
                    {
                        num = "00";
                        num = num.Insert(2, i.ToString());
                    }
                    else if (i < 100)
                    {
                        num = "0";
                        num = num.Insert(1, i.ToString());
                    }
                    else
                    {
                        num = i.ToString();
                    }

                    if (i == 0)
                    {
                        // A label is centred vertically within its bar and then raised by 40; bar
                        // 0 spans from 0 to Pos[0].
                        GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[0].Pos / 2 - 40, num, 60, 0.05, System.Windows.Media.Brushes.White, 1);
                    }
                    else
                    {
                        GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[i - 1].Pos + (GLOBAL.LinePos[i].Pos - GLOBAL.LinePos[i - 1].Pos) / 2 - 40, num, 60, 0.05, System.Windows.Media.Brushes.White, 1);
                    }
                    // The bar line is created at the bar's end position with 2.0 as its fifth
                    // argument.
                    GLOBAL.Bar[i] = DrawLine(0d, GLOBAL.LinePos[i].Pos, 300.0, GLOBAL.LinePos[i].Pos, 2.0, 2);
                }

                // An empty FileName makes the next save on close open the dialog again.
                GLOBAL.FileName = "";
                music.Text = "";
                musich.Text = "";
                artist.Text = "";
                designer.Text = "";
                comment.Text = "";
                // Metadata returns to its defaults: BPM text 120, comboBox3 at index 4 and Lv at
                // "1.00".
                NumericTextBox1.Text = "120";
                bpmEx.Text = "";
                comboBox3.SelectedIndex = 4;
                Lv.Text = "1.00";

                // Clearing MustSave means closing right after a new file does not prompt;
                // ChangeTitle then refreshes the title.
                GLOBAL.MustSave = 0;
                ChangeTitle();
            }
        }
    }
}
