/*
 * Shared part of the main editor window: the nested GLOBAL class holds bar positions, per-bar note
 * arrays and the WPF shapes that every handler reads and changes, and savefile turns that state
 * into a Shift_JIS text file. Each note's type is a bit field handled through GetNote, SetNote,
 * DeleteNote and IntPow. Before writing notes, savefile drops entries with none of bits 0 to 6 set
 * and removes attached rectangles from entries with only bit 0 set. It then sorts each bar by pos
 * with a quicksort that hands short ranges to insertion sort, and asks before leaving out notes
 * lying on a bar's end. The remaining methods draw white lines, rectangles and text on canvas2,
 * map a mouse Y to a bar, switch between write and pointer mode, pick the level code and build the
 * window title.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.Windows.Forms;

namespace GuitarationCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static state shared by every handler of the window; per-bar arrays are indexed by bar
        /// number and sized for 500 bars, so MaxLineNum must stay at or below 500 for the loops in
        /// savefile and CalcNowMouseLine to stay in bounds.
        /// </summary>
        public static class GLOBAL
        {
            /// <summary>
            /// The cast truncates toward zero, so any fraction is dropped: 99 with a rate of 0.1
            /// gives about 108.9, returned as 108.
            /// </summary>
            public static int TaxPrice(int iPrice, double dTax)
            {
                return (int)(iPrice * (1 + dTax));
            }

            public static string ver = "1.1.1";
            public static String FileName = "";
            /// <summary>
            /// Number of bars in use; savefile writes rows only for bars 0 to MaxLineNum-1, and
            /// CalcNowMouseLine never moves past MaxLineNum-1.
            /// </summary>
            public static int MaxLineNum = 8;
            /// <summary>
            /// Pos holds each bar's end position counted from the start, so a bar's length is its
            /// Pos minus the previous bar's Pos; savefile and CalcNowMouseLine both rely on Pos
            /// growing with the index.
            /// </summary>
            public static PosAndHaku[] LinePos = new PosAndHaku[500];
            public static TextBlock[] LineLabel = new TextBlock[500]; //ライン（小節）番号の表示
            public static Line[] Bar = new Line[500]; //ライン（小節）の表示　nowLine（レーン)の数
            /// <summary>
            /// Only the outer array exists here; each inner array must be allocated before a bar's
            /// small lines are stored in it.
            /// </summary>
            public static Line[][] SmallBar = new Line[500][];
            public static int[] SmallBarNum = new int[500];
            public static int[] MaxSmallBarNum = new int[500];
            public static int BarDistance = 192; //ライン（小節）の長さ　全音符長 通常192
            public static int BAR_DISTANCE_FUND = 192;
            /// <summary>
            /// Saved rounded to the nearest whole number by adding 0.5 before the int cast, so 1.5
            /// is written as 2.
            /// </summary>
            public static double LineMultiRate = 1;
            public static int SmallBarDis = 4;

            public static Line[] tateLine = new Line[10]; //縦線　10 1か２小節あたり一本
            public static Rectangle[] tateRect = new Rectangle[10];
            public static Rectangle[] note = new Rectangle[10000]; //初期宣言の初期化メチャメチャ遅いので，10レーン
            /// <summary>
            /// Only the outer array is created here; noteInfo[i] has to be allocated before
            /// savefile reads it, and only its first noteNum1Bar[i] entries count as live notes.
            /// </summary>
            public static NOTEINFO[][] noteInfo = new NOTEINFO[500][];
            public static CEP23[] NotePosCep = new CEP23[500];
            public static Rectangle targetRect = new Rectangle(); //ターゲット枠
            /// <summary>
            /// Level code written as the nann header line; comboBox3_SelectionChanged replaces it.
            /// </summary>
            public static string nann = "ExpG5";
            /// <summary>
            /// Live note count per bar; savefile lowers it when it drops entries and writes it as
            /// the count row of the file.
            /// </summary>
            public static int[] noteNum1Bar = new int[500];
            public static int NoteHeight = 9;

            public static int noteRectNum = 0; //note[]の－１
            public static int noteRectIndex = 0; //現在のnoteの長さを伸ばしてる時のnote[]の格納場所の記憶
            public static int MaxnoteRectIndex = 0;
            public static int MouseNowLine = 0;
            public static int MouseRNowLine = 0;

            public static int MODE = 0; //0ならwrite  1ならpointer

            /// <summary>
            /// Set to 1 to mark unsaved changes; ChangeTitle then appends an asterisk to the title.
            /// </summary>
            public static int MustSave = 0;

            public static System.Windows.Controls.ContextMenu menuListBox = new System.Windows.Controls.ContextMenu();
            public static System.Windows.Controls.ContextMenu menuBack = new System.Windows.Controls.ContextMenu();
            public static System.Windows.Controls.MenuItem menuItemChange2 = new System.Windows.Controls.MenuItem();
            public static System.Windows.Controls.MenuItem menuItemLong = new System.Windows.Controls.MenuItem();
            public static System.Windows.Controls.MenuItem menuItemChange = new System.Windows.Controls.MenuItem();

            
        }

        /// <summary>
        /// Per-bar pair saved in each bar row as cep3 followed by cep2.
        /// </summary>
        public struct CEP23 //精度あやしいけど，これより大きい桁に対応する時がくればdoubleに変える．
        {
            public int cep2;
            public int cep3;
        }

        /// <summary>
        /// One note of a bar. note is a bit field read and changed through GetNote, SetNote and
        /// DeleteNote; pos is the place inside the bar and the sort key; w1Index to w3Index point
        /// into GLOBAL.note, with -1 meaning no rectangle is attached.
        /// </summary>
        public struct NOTEINFO
        {
            public int note;
            public int pos;
            public int LongLength;
            public int bpm;
            public int bpmIndex;
            public int rIndex;
            public int gIndex;
            public int bIndex;
            public int yIndex;
            public int pIndex;
            public int opIndex;
            public int w1Index;
            public int w2Index;
            public int w3Index;
        }

        /// <summary>
        /// Bunshi and Bunbo are written together with Pos in each bar row of the saved file.
        /// </summary>
        public struct PosAndHaku
        {
            public int Pos;
            public int Bunshi;
            public int Bunbo;
        }

        public struct notedata
        {
            public int note;
            public int pos;
            public int bpm;
        }

        /// <summary>
        /// Overwrites the file with header lines, one row per bar, a row of per-bar note counts,
        /// then one row per kept note. The note arrays in memory are pruned and sorted along the
        /// way, so saving also changes the editor's state.
        /// </summary>
        private void savefile(string file)
        {
            int correctFlag = 0;
            string CopyStr = "";

            Encoding shiftJis = Encoding.GetEncoding("Shift_JIS");
            // The false argument makes the writer replace any existing file instead of appending
            // to it.
            StreamWriter sw = new StreamWriter(@file, false, shiftJis);

            //ヘッダ情報の書き込み ここにまとめて
            sw.WriteLine("LineMultiRate={0}\r\n", (int)(GLOBAL.LineMultiRate + 0.5));
            // A WriteLine whose format ends in \r\n leaves an empty line after the value.
            sw.WriteLine("SmallBarDis={0}\r\n", GLOBAL.SmallBarDis);
            sw.WriteLine("music={0}", music.Text);
            sw.WriteLine("musich={0}", musich.Text);
            sw.WriteLine("artist={0}", artist.Text);
            sw.WriteLine("designer={0}", designer.Text);
            sw.WriteLine("comment={0}", comment.Text);
            sw.WriteLine("bpm={0}", NumericTextBox1.Text);
            sw.WriteLine("bpmEx={0}", bpmEx.Text);
            sw.WriteLine("nann={0}", GLOBAL.nann);
            sw.WriteLine("lv={0}", Lv.Text);
            sw.WriteLine("MaxLineNum={0}", GLOBAL.MaxLineNum);
            
            //bpmデータを書き込み
            for (int i = 0; i < GLOBAL.MaxLineNum; i++)
            {
                CopyStr += GLOBAL.LinePos[i].Bunshi + " " + GLOBAL.LinePos[i].Bunbo + " " + GLOBAL.LinePos[i].Pos + " " + GLOBAL.NotePosCep[i].cep3 + " " + GLOBAL.NotePosCep[i].cep2 + "\r\n";
            }

            // CopyStr already ends in \r\n, so WriteLine adds one empty line after the bar rows.
            sw.WriteLine("{0}", CopyStr);

            for (int i = 0; i < GLOBAL.MaxLineNum; i++) //そのライン内にあるノーツを全検索して，wIndexが残ってたら消す
            {
                
                // The bound is reread on every pass, so when the while loop below lowers
                // noteNum1Bar[i] this loop stops earlier.
                for (int j = 0; j < GLOBAL.noteNum1Bar[i]; j++) //間でnoteNum1Barの値がかわるので注意
                {
                    // GetNote(note, 0, 6) is 0 when none of bits 0 to 6 is set; such an entry has
                    // its attached rectangle hidden and matching bit among 7 to 9 cleared, then is
                    // swapped into the last live slot and dropped by lowering the count. The loop
                    // repeats because the entry swapped into slot j has not been checked yet.
                    while (GetNote(GLOBAL.noteInfo[i][j].note, 0, 6) == 0 && j != GLOBAL.noteNum1Bar[i]) //これ思ったより時間くうかもしれないから（ソートするし）他の方法を探したほうがいいかもしれない
                    {
                        // The w1, w2 and w3 attachments are checked in that order and only the
                        // first one found is cleared.
                        if (GLOBAL.noteInfo[i][j].w1Index != -1) //ワイヤレスＢｳﾞあるいはワイヤレスＶｽﾗが出ていたら，小さくしてデータから値を抹消，要素数を減らす
                        {
                            GLOBAL.note[GLOBAL.noteInfo[i][j].w1Index].Visibility = System.Windows.Visibility.Collapsed;
                            DeleteNote(ref GLOBAL.noteInfo[i][j].note, 7);
                            GLOBAL.noteInfo[i][j].w1Index = -1;
                        }
                        else if (GLOBAL.noteInfo[i][j].w2Index != -1)
                        {
                            GLOBAL.note[GLOBAL.noteInfo[i][j].w2Index].Visibility = System.Windows.Visibility.Collapsed;
                            DeleteNote(ref GLOBAL.noteInfo[i][j].note, 8);
                            GLOBAL.noteInfo[i][j].w2Index = -1;
                        }
                        else if (GLOBAL.noteInfo[i][j].w3Index != -1)
                        {
                            GLOBAL.note[GLOBAL.noteInfo[i][j].w3Index].Visibility = System.Windows.Visibility.Collapsed;
                            DeleteNote(ref GLOBAL.noteInfo[i][j].note, 9);
                            GLOBAL.noteInfo[i][j].w3Index = -1;
                        }
                        Swap(ref GLOBAL.noteInfo[i][j], ref GLOBAL.noteInfo[i][GLOBAL.noteNum1Bar[i] - 1]); //どうせLongLength 0のやつを後ろにもっていっても順番が保たれるので。
                        // The dropped entry now sits just past the live range, where later loops
                        // and the sort do not reach it.
                        GLOBAL.noteNum1Bar[i]--;
                    }
                    

                    // GetNote(note, 1, 6) is 0 when bits 1 to 6 are all clear, and after the loop
                    // above bit 0 must then be set; such an entry keeps its place but loses its
                    // attachment. E.g. note 129 with w1Index set: 129 % 128 = 1, 1 / 2 = 0, so bit
                    // 7 is removed and note becomes 1.
                    if (GetNote(GLOBAL.noteInfo[i][j].note, 1, 6) == 0 && j != GLOBAL.noteNum1Bar[i]) //同様に，ロングノーツ以外ならワイヤレスも消す
                    {
                        if (GLOBAL.noteInfo[i][j].w1Index != -1) //ワイヤレスＢｳﾞあるいはワイヤレスＶｽﾗが出ていたら，小さくしてデータから値を抹消，要素数を減らす
                        {
                            GLOBAL.note[GLOBAL.noteInfo[i][j].w1Index].Visibility = System.Windows.Visibility.Collapsed;
                            DeleteNote(ref GLOBAL.noteInfo[i][j].note, 7);
                            GLOBAL.noteInfo[i][j].w1Index = -1;
                        }
                        else if (GLOBAL.noteInfo[i][j].w2Index != -1)
                        {
                            GLOBAL.note[GLOBAL.noteInfo[i][j].w2Index].Visibility = System.Windows.Visibility.Collapsed;
                            DeleteNote(ref GLOBAL.noteInfo[i][j].note, 8);
                            GLOBAL.noteInfo[i][j].w2Index = -1;
                        }
                        else if (GLOBAL.noteInfo[i][j].w3Index != -1)
                        {
                            GLOBAL.note[GLOBAL.noteInfo[i][j].w3Index].Visibility = System.Windows.Visibility.Collapsed;
                            DeleteNote(ref GLOBAL.noteInfo[i][j].note, 9);
                            GLOBAL.noteInfo[i][j].w3Index = -1;
                        }
                    }


                }

                //このfor文が時間かかるかも
                QuickSort(GLOBAL.noteInfo[i], GLOBAL.noteNum1Bar[i]); //ちなみに計算量Θ(nlnn) 354小節（全部のライン）で1秒


            }

            CopyStr = ""; //ここまで残り
            for (int i = 0; i < GLOBAL.MaxLineNum; i++)
            {
                // noteNum is captured once, so every entry live before this pass is visited even
                // after the count is lowered below.
                for (int j = 0, noteNum = GLOBAL.noteNum1Bar[i]; j < noteNum; j++)
                {
                    int SabaKomi = 0; //現在のノーツがLinePosにあるPosの頂点？だったら1
                    


                    // A note whose pos equals its bar's length lies exactly on the bar's end. Bar
                    // 0's length is its own Pos; later bars use the difference of two Pos values,
                    // e.g. Pos 192 and 384 give 192, so a note at pos 192 in bar 1 is flagged.
                    if (i == 0)
                    {
                        if (GLOBAL.noteInfo[i][j].pos == GLOBAL.LinePos[i].Pos)
                        {
                            SabaKomi = 1;
                        }
                    }
                    else if (GLOBAL.noteInfo[i][j].pos == GLOBAL.LinePos[i].Pos - GLOBAL.LinePos[i - 1].Pos)
                    {
                        SabaKomi = 1;
                    }

                    int Check = 0;
                    if (SabaKomi == 1) //削除するかどうか確認
                    {
                        string sMessageBoxText = "ERROR[Code:051]が発生しています。\r\n修正してもよろしいでしょうか？\r\n(修正した場合、出力後必ず保存したファイルを開き直してください。)";
                        string sCaption = "確認";

                        MessageBoxButton btnMessageBox = MessageBoxButton.YesNo;
                        MessageBoxImage icnMessageBox = MessageBoxImage.Exclamation;

                        // The user is asked once for each flagged note; any answer other than Yes
                        // leaves Check at 0 and the note is written.
                        MessageBoxResult rsltMessageBox = System.Windows.MessageBox.Show(sMessageBoxText, sCaption, btnMessageBox, icnMessageBox);

                        switch (rsltMessageBox)
                        {
                            case MessageBoxResult.Yes:
                                Check = 1;
                                break;

                            case MessageBoxResult.No:
                                Check = 0;
                                break;
                        }
                    }

                    // A removed note is left out of the note rows and its bar's count drops by
                    // one, so the count row written later still matches the number of rows for
                    // that bar.
                    if (Check == 1) //削除するのだったら
                    {
                        correctFlag = 1;
                        GLOBAL.noteNum1Bar[i]--;
                    }
                    else
                    {
                        // Note row format: bpm, note bits, LongLength, pos, separated by spaces.
                        CopyStr += GLOBAL.noteInfo[i][j].bpm + " " + GLOBAL.noteInfo[i][j].note + " " + GLOBAL.noteInfo[i][j].LongLength + " " + GLOBAL.noteInfo[i][j].pos + "\r\n";
                    }


                }
            }

            string CopyStr2 = "";
            for (int i = 0; i < GLOBAL.MaxLineNum; i++)
            {
                // Counts are space separated in bar order, with a trailing space.
                CopyStr2 += GLOBAL.noteNum1Bar[i] + " ";
            }
            // Written only after all counts are final, including the decrements above, followed by
            // an empty line and then the note rows.
            sw.WriteLine("{0}\r\n", CopyStr2);
            sw.WriteLine("{0}", CopyStr);
            sw.Close();

            // Stored as given, so ChangeTitle shows this path.
            GLOBAL.FileName = @file;

            // Shown only if the user accepted at least one removal.
            if (correctFlag == 1)
            {
                System.Windows.MessageBox.Show("修正のあったファイルが保存されました。\r\n作業を続ける場合は'必ず'今保存したファイルを開き直してください。");
            }

        }

        /// <summary>
        /// Adds a white line to canvas2 at the given Z order and returns it so the caller can keep
        /// a reference and change it later.
        /// </summary>
        private Line DrawLine(double x1, double y1, double x2, double y2, double thick, int Zindex)
        {
            Line l = new Line();
            l.Stroke = System.Windows.Media.Brushes.White;
            l.X1 = x1;
            l.Y1 = y1;
            l.X2 = x2;
            l.Y2 = y2;
            l.StrokeThickness = thick;
            canvas2.Children.Add(l);

            Canvas.SetZIndex(l, Zindex);

            return l;
        }

        /// <summary>
        /// x1, y1 is the top-left corner and the size is the difference to x2, y2, so x2 and y2 are
        /// expected to be no smaller; the rectangle is added to canvas2 and returned.
        /// </summary>
        private Rectangle DrawRectangle(Double x1, Double y1, Double x2, Double y2, System.Windows.Media.SolidColorBrush color, int Zindex)
        {
            Rectangle r = new Rectangle();
            r.Fill = color;
            r.Width = x2 - x1;
            r.Height = y2 - y1;
            Canvas.SetTop(r, y1);
            Canvas.SetLeft(r, x1);
            canvas2.Children.Add(r);

            Canvas.SetZIndex(r, Zindex);

            return r;
        }

        /// <summary>
        /// Places a text block with its top-left corner at x1, y1 on canvas2 and returns it.
        /// </summary>
        private TextBlock DrawText(Double x1, Double y1, String str, int FSize, Double Opacity, System.Windows.Media.SolidColorBrush color, int Zindex)
        {
            TextBlock t = new TextBlock();
            t.Text = str;
            t.FontSize = FSize;
            t.Foreground = color;
            t.Opacity = Opacity;
            Canvas.SetTop(t, y1);
            Canvas.SetLeft(t, x1);
            canvas2.Children.Add(t);

            Canvas.SetZIndex(t, Zindex);
            return t;
        }

        /// <summary>
        /// Returns 1 if any bit from color to color2 inclusive is set: the modulo by 2^(color2+1)
        /// keeps bits 0 to color2 and the division by 2^color drops those below color. E.g. note
        /// 129, color 1, color2 6: 129 % 128 = 1, 1 / 2 = 0, so 0.
        /// </summary>
        private int GetNote(int note, int color, int color2)
        {
            if ((note % IntPow(2, color2 + 1) / IntPow(2, color)) == 0) //2で割って余りが出ない場合　ｃolor+1で再上位のビットを捨ててる
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns bit number color of note as 0 or 1, e.g. note 5 with color 2 gives 5 / 4 % 2 =
        /// 1.
        /// </summary>
        private int GetNote(int note, int color)
        {
            return (note / IntPow(2, color)) % 2;
        }

        /// <summary>
        /// Adds the bit only when it is clear, so calling it again leaves note unchanged.
        /// </summary>
        private void SetNote(ref int note, int color)
        {
            if ((note / IntPow(2, color)) % 2 == 0)
            {
                note += IntPow(2, color);
            }
        }

        /// <summary>
        /// Clears the bit only when it is set, e.g. 129 with color 7 becomes 1; a clear bit is left
        /// as is.
        /// </summary>
        private void DeleteNote(ref int note, int color)
        {
            if ((note / IntPow(2, color)) % 2 == 1)
            {
                note -= IntPow(2, color);
            }
        }

        /// <summary>
        /// Integer power by repeated multiplication; a y of 0 or less returns 1, so IntPow(2, 0) is
        /// 1.
        /// </summary>
        private int IntPow(int x, int y) //y乗
        {
            int result = 1;
            for (int n = 0; n < y; n++) { result *= x; }
            return result; //うーん独自関数になってしまったけど今さら
        }

        // pos昇順に並び変え
        public static void QuickSort(NOTEINFO[] a, int length)
        {
            // Only the first length entries are sorted, so entries past a bar's live count stay
            // where they are.
            QuickSort(a, 0, length - 1);
        }

        // 挿入ソート
        private static void InsertSort(NOTEINFO[] a, int first, int last)
        {
            // Moves each entry left by adjacent swaps while its left neighbour has a larger pos;
            // equal pos values are never swapped, so their order is kept.
            for (int i = first + 1; i <= last; i++)
            {
                for (int j = i; j > first && a[j - 1].pos.CompareTo(a[j].pos) > 0; j--)
                {
                    Swap(ref a[j], ref a[j - 1]);
                }
            }
        }

        // クイックソート
        private static void QuickSort(NOTEINFO[] a, int first, int last)
        {
            // Ranges shorter than THRESHOLD go to insertion sort, which also ends the recursion.
            if ((last - first) < THRESHOLD)
            {
                InsertSort(a, first, last);
                return;
            }

            // The pivot is the median pos of the first, middle and last entries.
            int pivot = Median(a[first].pos, a[(first + last) / 2].pos, a[last].pos);

            int left = first;
            int right = last;
            // The guards left < last and right > first keep both scans inside the range; entries
            // with equal pos can change order here, unlike in InsertSort.
            while (left <= right)
            {
                while ((left < last) && (a[left].pos.CompareTo(pivot) < 0))
                {
                    left++;
                }

                while ((right > first) && (a[right].pos.CompareTo(pivot) >= 0))
                {
                    right--;
                }

                if (left > right)
                {
                    break;
                }

                Swap(ref a[left], ref a[right]);
                left++;
                right--;
            }

            QuickSort(a, first, left - 1);
            QuickSort(a, left, last);
        }

        // 3つの値のメディアン
        private static T Median<T>(T a, T b, T c) where T : System.IComparable<T>
        {
            // Orders three local copies by swaps and returns the middle one, e.g. 5, 1, 3 becomes
            // 1, 3, 5 and 3 is returned; the caller's values are not touched.
            if (a.CompareTo(b) > 0)
            {
                Swap(ref a, ref b);
            }

            if (a.CompareTo(c) > 0)
            {
                Swap(ref a, ref c);
            }

            if (b.CompareTo(c) > 0)
            {
                Swap(ref b, ref c);
            }

            return b;
        }

        // 値の入れ替え
        public static void Swap<T>(ref T a, ref T b)
        {
            T work = a;
            a = b;
            b = work;
        }

        /// <summary>
        /// Builds the title from the saved path, or 新規 when none is set, plus an asterisk when
        /// GLOBAL.MustSave is 1, e.g. "Guitaration Creator [新規*]" for a new, changed document.
        /// </summary>
        public void ChangeTitle()
        {
            string KariFileName = "";
            string MustSave = "";
            if (GLOBAL.MustSave == 1)
            {
                MustSave = "*";
            }

            if (GLOBAL.FileName == "")
            {
                KariFileName = "新規";
            }
            else
            {
                KariFileName = GLOBAL.FileName;
            }

            this.Title = "Guitaration Creator [" + KariFileName + MustSave + "]";
        }

        //GCD
        public int gcd(int m, int n)
        {
            // Either argument 0 gives 0. Uses repeated subtraction, valid for positive inputs: 12
            // and 18 become 12 and 6, then 6 and 6, returning 6.
            if (m == 0 || n == 0) return 0;

            while (m != n)
            {
                if (m > n)
                {
                    m = m - n;
                }
                else
                {
                    n = n - m;
                }
            }
            return m;
        }

        //LCM 最小公倍数
        public int lcm(int m, int n)
        {
            // Divides before multiplying to keep the intermediate smaller: 12 and 18 give 12 / 6 *
            // 18 = 36; 0 if either is 0.
            if (m == 0 || n == 0) return 0;

            return m / gcd(m, n) * n;
        }

        /// <summary>
        /// Moves GLOBAL.MouseNowLine from its previous value instead of searching from bar 0: back
        /// while the previous bar's Pos exceeds p.Y, then forward while the current bar's Pos is
        /// not above p.Y, stopping at MaxLineNum-1. With Pos 192, 384, 576 and p.Y 200 from bar 0,
        /// 192 ≤ 200 moves to bar 1, whose 384 is larger, so the result is 1.
        /// </summary>
        public void CalcNowMouseLine(System.Windows.Point p) //今マウスがどの小節にいるのか計算して入れてくれる
        {
            if (GLOBAL.MouseNowLine != 0)
            {
                while (GLOBAL.LinePos[GLOBAL.MouseNowLine - 1].Pos > p.Y) //小節をまたいだか？
                {
                    GLOBAL.MouseNowLine--;
                    if (GLOBAL.MouseNowLine == 0)
                    {
                        break;
                    }
                }
            }

            while (GLOBAL.LinePos[GLOBAL.MouseNowLine].Pos <= p.Y) //小節をまたいだか？　Darwから消したら動かなかった
            {
                if (GLOBAL.MouseNowLine < GLOBAL.MaxLineNum - 1)
                {
                    GLOBAL.MouseNowLine++;
                }
                else
                {
                    break;
                }
            }
        }



        /// <summary>
        /// Write mode shows mousechase and disables and hides canvas2's context menu. The two
        /// toggles stay exclusive: if both end up checked the other is unchecked, and if neither is
        /// checked this one is checked again.
        /// </summary>
        private void btnWrite_Clicked(object sender, RoutedEventArgs e)
        {
            GLOBAL.MODE = 0;
            mousechase.Visibility = System.Windows.Visibility.Visible;
            canvas2.ContextMenu.IsEnabled = false;
            canvas2.ContextMenu.Visibility = Visibility.Hidden;
            if (btnPointer.IsChecked == true && btnWrite.IsChecked == true)
            {
                btnPointer.IsChecked = false;
            }
            else if (btnPointer.IsChecked == false && btnWrite.IsChecked == false)
            {
                btnWrite.IsChecked = true; //無選択のときは，writeにする 
            }
        }

        /// <summary>
        /// Pointer mode hides mousechase and applies the same toggle rule; canvas2's context menu
        /// is not changed here.
        /// </summary>
        private void btnPointer_Clicked(object sender, RoutedEventArgs e)
        {
            GLOBAL.MODE = 1;
            mousechase.Visibility = System.Windows.Visibility.Hidden;
            if (btnPointer.IsChecked == true && btnWrite.IsChecked == true)
            {
                btnWrite.IsChecked = false;
            }
            else if (btnPointer.IsChecked == false && btnWrite.IsChecked == false)
            {
                btnPointer.IsChecked = true; //無選択のときは，pointerにする 
            }
        }

        private void onClick_Version(object sender, RoutedEventArgs e)
        {
            //Windowの作成

            VersionDialog win = new VersionDialog();

            // ShowDialog blocks until the version window is closed.
            win.ShowDialog();//ウィンドウを開く。モーダルウィンドウ。

        }

        private void comboBox3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Indexes 0 to 7 map to fixed level codes; any other index, such as -1 with nothing
            // selected, leaves GLOBAL.nann unchanged.
            int nCombo11Index = comboBox3.SelectedIndex;
            switch (nCombo11Index)
            {
                case 0:
                    GLOBAL.nann = "NovG5";
                    break;
                case 1:
                    GLOBAL.nann = "NovB5";
                    break;
                case 2:
                    GLOBAL.nann = "RegG5";
                    break;
                case 3:
                    GLOBAL.nann = "RegB5";
                    break;
                case 4:
                    GLOBAL.nann = "ExpG5";
                    break;
                case 5:
                    GLOBAL.nann = "ExpB5";
                    break;
                case 6:
                    GLOBAL.nann = "MstG5";
                    break;
                case 7:
                    GLOBAL.nann = "MstB5";
                    break;
                default:
                    break;
            }
        }


    }
}
