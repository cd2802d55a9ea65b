/*
 * Mouse handlers for a chart editor canvas that add, remove and lengthen notes. They keep GLOBAL's
 * per-line note tables and its array of drawn rectangles in step with each other. GLOBAL.MODE
 * decides what a click does. In mode 0, a left click on canvas2 adds a lane at the clicked tick
 * and draws a rectangle, and a right click on a note rectangle removes that lane. InputLong, run
 * from a rectangle's context menu, switches to mode 2; the next left click sets that note's long
 * length and returns to mode 1. Positions are kept in ticks, 192 per BarDistance pixels, measured
 * from the top of the current line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuitarationCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Left click on the canvas. Every click marks the document as needing a save, even when
        /// mode 1 does nothing or the input is refused.
        /// </summary>
        private void onMouseLClick(object sender, MouseButtonEventArgs e)
        {
            GLOBAL.MustSave = 1;
            ChangeTitle();

            Point point = e.GetPosition(canvas2);
            int n, i,ret,k;
            int breakFlag = 0;
            double X,Y;

            // The note is placed at the mousechase rectangle's position, not at the raw mouse
            // point; point is only passed to CalcNowMouseLine.
            X = Canvas.GetLeft(this.mousechase);
            Y = Canvas.GetTop(this.mousechase);


            CalcNowMouseLine(point);

            if (GLOBAL.MODE == 0)
            {
                double bpmValue;
				int Bpm = -1;
                // Lane from 30-pixel columns: X = 95 gives (int)95.5 / 30 = 3. Lane 0 is the BPM
                // lane, 1 to 5 are red, green, blue, yellow and pink, 6 is open, and 7 to 9 are
                // the light-colored lanes. Clamping keeps clicks outside the columns in range.
                n = (int)(X + 0.5) / 30;

                if (n < 0)
                    n = 0;
                if (n > 9)
                    n = 9;

                if (GLOBAL.MouseNowLine == 0)
                {
                    // Tick within the bar, rounded: with BarDistance 480, Y = 120 gives 120 * 192
                    // / 480 = 48. On later lines, Y is first made relative to the previous line's
                    // Pos.
                    i = (int)((Y * 192) / GLOBAL.BarDistance + 0.5);
                }
                else
                {
                    i = (int)(((Y - GLOBAL.LinePos[GLOBAL.MouseNowLine - 1].Pos) * 192) / GLOBAL.BarDistance + 0.5);
                }

                // Looks for an entry already at this tick. If one is found, k stops on it and the
                // new lane is merged into that entry instead of making a second entry.
                for (k = 0; k < GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine]; ++k)
                {
                    if (GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].pos == i)//同じPositionノートがあったとき
                    {
                        // The lane is already set, so nothing is added and no rectangle is drawn.
                        if (GetNote(GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note, n) == 1)
                        {//すでにノートが打たれている
                            breakFlag = 0;
                            break;
                        }
                        else
                        {
                            // A BPM lane asks for a value through Window1. The value is rounded,
                            // so 120.6 becomes 121, and it must come out at least 1. On bad input
                            // nothing is placed.
                            if (n == 0)
                            {
                                Window1 b = new Window1();
                                b.ShowDialog();
                                if (double.TryParse(b.textBox1.Text, out bpmValue))
                                {
                                    Bpm = (int)(bpmValue + 0.5);
                                    if (Bpm <= 0)
                                    {
                                        MessageBox.Show("0以上の値を入力してください");
                                        breakFlag = 0;
                                        Bpm = -1;
                                        break;
                                    }
                                    GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].bpm = Bpm;
                                }
                                else
                                {
                                    MessageBox.Show("数値で入力してください");
                                    breakFlag = 0;
                                    break;
                                }
                            }

                            // A colored lane 1 to 5 is refused when GetNote reports lane 6 set on
                            // this entry.
                            if (n >= 1 && n <= 5 && GetNote(GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note, 6) == 1)//２重緑入力
                            {
                                breakFlag = 0;
                                break;
                            }
                        }


                        
                        // (note / 2) % 32 is nonzero when any of bits 1 to 5 of note is set, so
                        // lane 6 is refused next to those.
                        if(n == 6 && (GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note/2)%(int)Math.Pow(2,5) != 0)//open+赤,黄,青,桃入力
                        {
                            breakFlag = 0;
                            break;
                        }
                        // note / 128 is nonzero when any bit from 7 up is set, so a lane above 6
                        // is refused when such a bit is already present.
                        if (n > 6 && (GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note / (int)Math.Pow(2, 7)) != 0)//ノーツ付属+(赤,黄,青,桃,open)入力
                        {
                            breakFlag = 0;
                            break;
                        }
                        

                        // The merge is accepted. breakFlag 1 lets the drawing step run, with k
                        // still pointing at the existing entry.
                        breakFlag = 1;
                        SetNote(ref GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note, n);
                        break;
                    }
                }

                // k equals the count only when the loop ran to the end without a break, that is,
                // when no entry has this tick.
                if (k == GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine])//同じPositionノートがないとき
                {
                    if (n == 0)
                    {
                        Window1 b = new Window1();
                        b.ShowDialog();
                        if (double.TryParse(b.textBox1.Text, out bpmValue))
                        {
                            Bpm = (int)(bpmValue + 0.5);
							if (Bpm <= 0)
							{
                                MessageBox.Show("0以上の値を入力してください");
                                breakFlag = 0;
                                Bpm = -1;
							}
							else
								breakFlag = 1;
                        }
                        else
                        {
                            MessageBox.Show("数値で入力してください");
                            breakFlag = 0;
                            Bpm = -1;
                        }
					}
                    else
                        breakFlag = 1;

                    if (breakFlag == 1)
                    {



                        // Capacity grows in steps of 16. When 16 entries exist, the array becomes
                        // 32 long before slot 16 is written, so each line's array must start with
                        // at least 16 slots.
                        if (GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine] % 16 == 0 && GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine] > 0)
                            Array.Resize(ref GLOBAL.noteInfo[GLOBAL.MouseNowLine], GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine] + 16);
                        GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine]++;

                        // k equals the old count here, so these lines fill the slot just reserved.
                        GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note = 0;
                        SetNote(ref GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].note, n);
                        GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].pos = i;//*1/位置
                        GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].LongLength = 0;
                        GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].bpm = Bpm;

                            // -1 means the lane has no rectangle. The deletion and resize code
                            // tests for this value before touching GLOBAL.note.
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].rIndex = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].gIndex = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].bIndex = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].yIndex = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].pIndex = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].opIndex = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].w1Index = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].w2Index = -1;
                            GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].w3Index = -1;

                        // cep2 is divided by 2 until it divides the tick, and cep3 is divided by 3
                        // the same way. Each new value divides the old one, so it stays a divisor
                        // of every tick added before. Example: cep2 = 64 and i = 48 give 32, then
                        // 16.
                        while (i % GLOBAL.NotePosCep[GLOBAL.MouseNowLine].cep2 != 0)
                        {
                            GLOBAL.NotePosCep[GLOBAL.MouseNowLine].cep2 /= 2;
                        }
                        while (i % GLOBAL.NotePosCep[GLOBAL.MouseNowLine].cep3 != 0)
                        {
                            GLOBAL.NotePosCep[GLOBAL.MouseNowLine].cep3 /= 3;
                        }

                    }
                }

                ////////////////Rectangle作成////////////////////
                if (breakFlag == 1)
                {
                    // Draws the rectangle for lane n at the mousechase position, 29 pixels wide.
                    // Its index in GLOBAL.note is stored in the entry's field for that lane so
                    // later handlers can reach it.
                    GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(X, Y, X + 29, Y + GLOBAL.NoteHeight, Brushes.Black, 1);
                    GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                    GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;

                    // In mode 0, releasing the right button over this rectangle deletes its lane
                    // through onMouseRectRClick.
                    GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;
                    GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;

                    // Every rectangle drawn here gets the same menuListBox context menu.
                    GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;

                    if(n == 0){
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Gray;
						// The tooltip shows the entered BPM.
						GLOBAL.note[GLOBAL.noteRectIndex].ToolTip = Bpm.ToString();
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].bpmIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 1)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Red;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].rIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 2)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Green;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].gIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 3)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Blue;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].bIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 4)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Yellow;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].yIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 5)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Pink;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].pIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 6)
					{//オープン

						// An open note spans the five colored columns: left 33 plus width 144
						// reaches x = 177, inside the range 30 to 180. onMouseRectRClick and
						// InputLong use the left value of 33 to recognise an open note.
						Canvas.SetLeft(GLOBAL.note[GLOBAL.noteRectIndex], 33);
						GLOBAL.note[GLOBAL.noteRectIndex].Width = 144;
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.Purple;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].opIndex = GLOBAL.noteRectIndex;
					}
					else if (n == 7)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.LightGreen;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].w1Index = GLOBAL.noteRectIndex;
					}
					else if (n == 8)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.LightSalmon;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].w2Index = GLOBAL.noteRectIndex;
					}
					else if (n == 9)
					{
						GLOBAL.note[GLOBAL.noteRectIndex].Fill = Brushes.LightBlue;
						GLOBAL.noteInfo[GLOBAL.MouseNowLine][k].w3Index = GLOBAL.noteRectIndex;
					}

                    GLOBAL.noteRectIndex++;

                    // GLOBAL.note grows by 10000 each time the count reaches a multiple of 10000.
                    // After rectangle 9999 is stored, the count is 10000 and the array becomes
                    // 20000 long, so the next slot exists.
                    if (GLOBAL.noteRectIndex % 10000 == 0 && GLOBAL.noteRectIndex > 0)
                        Array.Resize(ref GLOBAL.note, GLOBAL.noteRectIndex + 10000);

                    // MaxnoteRectIndex keeps the highest count reached.
                    if (GLOBAL.noteRectIndex > GLOBAL.MaxnoteRectIndex)
                        GLOBAL.MaxnoteRectIndex = GLOBAL.noteRectIndex;
                }
            }
            else if (GLOBAL.MODE == 1)//Noteが選択されていて、StandByPositionが立っていないとき
            { }
            else if (GLOBAL.MODE == 2)
            {
                // Mode 2 stretches targetRect, chosen through InputLong, down to the mousechase
                // position. A drop at or above the rectangle's top gives it the normal NoteHeight.
                int varHeight = (int)(Y - Canvas.GetTop(GLOBAL.targetRect) + 0.5);//ドラッグ現在位置
                if (varHeight > 0)
                    GLOBAL.targetRect.Height = varHeight;
                else
                    GLOBAL.targetRect.Height = GLOBAL.NoteHeight;

                // Finds the line holding the target's top. The first loop steps back while the
                // previous line's Pos lies below that top; the second steps forward while this
                // line's Pos is at or above it. The search stops at MaxLineNum - 1.
                for (ret = GLOBAL.MouseNowLine; ret > 0 && GLOBAL.LinePos[ret - 1].Pos > Canvas.GetTop(GLOBAL.targetRect); --ret) ;//選択したノーツがあるLine探す
                for (; ret < GLOBAL.MaxLineNum - 1 && GLOBAL.LinePos[ret].Pos <= Canvas.GetTop(GLOBAL.targetRect); ++ret) ;


                // Matches an entry by converting its tick back to pixels and comparing the result
                // with the rectangle's rounded top. Example: pos 48 with BarDistance 480 gives 48
                // * 480 / 192 = 120.
                for (int j = 0; j < GLOBAL.noteNum1Bar[ret]; ++j)//noteInfo探して最適化
                {
                    if (ret == 0)
                    {
                        if (GLOBAL.noteInfo[ret][j].pos * GLOBAL.BarDistance / 192 == (int)(Canvas.GetTop(GLOBAL.targetRect) + 0.5))
                        {
                            if (varHeight <= 0)
                                varHeight = 0;
                            // Length in ticks: a 120-pixel drag with BarDistance 480 gives 120 *
                            // 192 / 480 = 48, and a drag at or above the top gives 0. Only lanes 1
                            // to 5 are resized, and a zero length is drawn at NoteHeight.
                            GLOBAL.noteInfo[ret][j].LongLength = varHeight * 192 / GLOBAL.BarDistance;

                            if (varHeight == 0)
                                varHeight = GLOBAL.NoteHeight;
                            if (GLOBAL.noteInfo[ret][j].rIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].rIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].gIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].gIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].bIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].bIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].yIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].yIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].pIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].pIndex].Height = varHeight;
                            break;
                        }
                    }
                    else
                    {
                        if (GLOBAL.noteInfo[ret][j].pos * GLOBAL.BarDistance / 192 + GLOBAL.LinePos[ret - 1].Pos ==
                           (int)(Canvas.GetTop(GLOBAL.targetRect) + 0.5))
                        {
                            if (varHeight <= 0)
                                varHeight = 0;
                            GLOBAL.noteInfo[ret][j].LongLength = varHeight * 192 / GLOBAL.BarDistance;

                            if (varHeight == 0)
                                varHeight = GLOBAL.NoteHeight;
                            if (GLOBAL.noteInfo[ret][j].rIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].rIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].gIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].gIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].bIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].bIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].yIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].yIndex].Height = varHeight;
                            if (GLOBAL.noteInfo[ret][j].pIndex != -1)
                                GLOBAL.note[GLOBAL.noteInfo[ret][j].pIndex].Height = varHeight;
                            break;
                        }
                    }

                    // Reached only when the last entry also fails to match. When the line has no
                    // entries, the loop does not run and no message appears.
                    if (j == GLOBAL.noteNum1Bar[ret] - 1)//見つからなかったよ!!!Top位置が同じか探せなかった
                        MessageBox.Show("Error:022");
                }

                // The mode returns to 1 after a single drag, whether or not an entry matched.
                GLOBAL.MODE = 1;
            }

        }

        /// <summary>
        /// In mode 0 the canvas context menu is disabled and hidden. In mode 1 it is shown and the
        /// current line is stored in MouseRNowLine.
        /// </summary>
        private void onMouseRClick(object sender, MouseButtonEventArgs e)//表の外の右クリック
        {
            if (GLOBAL.MODE == 0)
            {
                canvas2.ContextMenu.IsEnabled = false;
                canvas2.ContextMenu.Visibility = Visibility.Hidden;
            }
            else if (GLOBAL.MODE == 1)//Noteが選択されていて、StandByPositionが立っていないとき
            {
                canvas2.ContextMenu.IsEnabled = true;
                canvas2.ContextMenu.Visibility = Visibility.Visible;

                GLOBAL.MouseRNowLine = GLOBAL.MouseNowLine;
            }
        }

        private void onMouseRectLClick(object sender, MouseButtonEventArgs e)
        {


        }

        /// <summary>
        /// Right button released on a note rectangle. In mode 0 it removes that rectangle's lane
        /// from its entry. In mode 1 it enables the rectangle's menu and disables the canvas menu.
        /// </summary>
        private void onMouseRectRClick(object sender, MouseButtonEventArgs e)
        {
            GLOBAL.MustSave = 1;
            ChangeTitle();

            Point point = e.GetPosition(canvas2);
            Rectangle rect = e.OriginalSource as Rectangle;
            int i;
            int k;
            int ret;
            double X, Y;

            if (GLOBAL.MODE == 0)
            {
                X = Canvas.GetLeft(rect);
                Y = Canvas.GetTop(rect);
                CalcNowMouseLine(point);

                // An open note sits at left 33, which would map to column 1. Replacing X with 180
                // gives 180 / 30 = 6, the open lane.
                if ((int)(X + 0.5) == 33)//+ok
                    X = 180;
                k = (int)(X + 0.5) / 30;

                if (GLOBAL.MouseNowLine == 0)
                {
                    // Uses the same tick formula as placement, so the result equals the entry's
                    // stored pos.
                    ret = (int)((Y * 192) / GLOBAL.BarDistance + 0.5);
                }
                else
                {
                    ret = (int)(((Y - GLOBAL.LinePos[GLOBAL.MouseNowLine - 1].Pos) * 192) / GLOBAL.BarDistance + 0.5);
                }
                for (i = 0; i < GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine]; ++i)
                {
                    if (GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].pos == ret)
                    {
                        // The rectangle's lane must be set in the entry. If it is not, code 011 is
                        // shown and the search stops.
                        if (GetNote(GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].note, k) == 0)
                        {
                            MessageBox.Show("ERROR!code:011\n");
                            break;
                        }

                        // Clears the lane's rectangle index so that the resize code skips this
                        // lane.
                        switch (k)
                        {
                            case 0:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].bpmIndex = -1;
                                break;
                            case 1:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].rIndex = -1;
                                break;
                            case 2:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].gIndex = -1;
                                break;
                            case 3:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].bIndex = -1;
                                break;
                            case 4:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].yIndex = -1;
                                break;
                            case 5:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].pIndex = -1;
                                break;
                            case 6:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].opIndex = -1;
                                break;
                            case 7:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].w1Index = -1;
                                break;
                            case 8:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].w2Index = -1;
                                break;
                            case 9:
                                GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].w3Index = -1;
                                break;
                        }

                        DeleteNote(ref GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].note, k);

                        // LongLength is kept while GetNote(note, 0, 6) is nonzero after the
                        // removal; otherwise it is reset to 0.
                        if (GetNote(GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].note, 0, 6) != 0)
                            break;

                        GLOBAL.noteInfo[GLOBAL.MouseNowLine][i].LongLength = 0;
                        break;
                    }
                }

                // Reached when no entry has this tick.
                if (i == GLOBAL.noteNum1Bar[GLOBAL.MouseNowLine])
                {
                    MessageBox.Show("ERROR!code:012\n a");
                }

                // The rectangle is only collapsed. It stays in GLOBAL.note and on the canvas, and
                // the entry stays in noteInfo with the count unchanged.
                rect.Visibility = Visibility.Collapsed;
                rect.ContextMenu.IsEnabled = false;
                rect.ContextMenu.Visibility = Visibility.Hidden;
            }
            else if (GLOBAL.MODE == 1)
            {
                // Mode 1 shows the rectangle's own menu in place of the canvas menu and records
                // the current line.
                rect.ContextMenu.IsEnabled = true;
                rect.ContextMenu.Visibility = Visibility.Visible;

                canvas2.ContextMenu.IsEnabled = false;
                canvas2.ContextMenu.Visibility = Visibility.Hidden;

                GLOBAL.MouseRNowLine = GLOBAL.MouseNowLine;
            }
        }

        /// <summary>
        /// The rectangle is hidden while the right button is down; onMouseChaseRClickUp makes it
        /// visible again.
        /// </summary>
        private void onMouseChaseRClickDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = e.OriginalSource as Rectangle;
            rect.Visibility = Visibility.Hidden;
        }

        private void onMouseChaseRClickUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = e.OriginalSource as Rectangle;
            rect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Context menu command that arms long-note input. The rectangle the menu was opened on
        /// becomes targetRect. If the placement target is not a Rectangle, the earlier targetRect
        /// is kept.
        /// </summary>
        private void InputLong(object sender, RoutedEventArgs e)
        {
            UIElement buttonKari = ((e.Source as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (buttonKari is Rectangle)
            {
                GLOBAL.targetRect = buttonKari as Rectangle;
            }
            int buttonNo = (int)(Canvas.GetLeft(GLOBAL.targetRect) + 0.5);

            // Only colored lanes 1 to 5 can be lengthened. A left value from 30 to 179 excludes
            // the BPM column and lanes 6 to 9, and excluding 33 leaves out the open note. The next
            // left click in onMouseLClick then sets the length.
            if (buttonNo != 33 && buttonNo >= 30 && buttonNo < 180)
            {
                GLOBAL.MODE = 2;
            }


        }
    }
}
