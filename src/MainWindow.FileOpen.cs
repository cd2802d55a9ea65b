/*
 * Opens a .gcf chart file after asking whether to discard unsaved edits, and replaces the chart
 * being edited. It first removes the current bar lines, labels and note rectangles from canvas2
 * and resets the matching GLOBAL arrays, then reads the file as Shift_JIS text. Reading is a small
 * state machine: key=value header lines, then from MaxLineNum on a block of per-line meter data, a
 * blank line, a line of per-line note counts, a blank line, and one note per text line. The
 * drawing steps that follow depend on counts parsed earlier (MaxLineNum, SmallBarDis, noteNum1Bar)
 * and on noteInfo having been reallocated when the counts block closed. The handler ends by
 * clearing the unsaved flag and refreshing the title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using System.Text;

namespace GuitarationCreator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles the open command; every step below reads or writes the shared GLOBAL state and
        /// canvas2, so the order of clearing, parsing and redrawing matters.
        /// </summary>
        private void FileOpenCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Starts at 1 so that, with no unsaved edits, the file dialog opens without asking.
            int isOverWrite = 1;

            /* 編集中データの保存確認 */
            if (GLOBAL.MustSave == 1)
            {
                // The prompt asks whether the data being edited may be discarded; only a yes
                // answer lets the load go on.
                string message = "編集中のデータがあります。\n内容を破棄してもよろしいでしょうか？";
                string caption = "確認";
                MessageBoxButton button = MessageBoxButton.YesNoCancel;
                MessageBoxImage icon = MessageBoxImage.Exclamation;

                MessageBoxResult result;
                result = System.Windows.MessageBox.Show(message, caption, button, icon);

                // No and Cancel both set 0, so either answer leaves the current chart untouched
                // and the method returns without opening a dialog.
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        isOverWrite = 1;
                        break;

                    case MessageBoxResult.No:
                        isOverWrite = 0;
                        break;

                    case MessageBoxResult.Cancel:
                        isOverWrite = 0;
                        break;
                }
            }

            /* ファイル選択 */
            if (isOverWrite == 1)
            {
                // The filter shows only *.gcf files; the dialog result is a nullable bool, and
                // only true (a file chosen and confirmed) starts the load.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.FileName = "";
                dialog.DefaultExt = ".gcf";
                dialog.Filter = "Guitaration Creator Files|*.gcf";
                bool? ret = dialog.ShowDialog();

                if (ret == true)
                {
                    // The new path is stored in GLOBAL.FileName before any parsing, so it is
                    // already set even if reading the file later throws.
                    string inFilePath = dialog.FileName;

                    /* 現在の編集データ消去 */
                    GLOBAL.FileName = inFilePath;
                    // Clearing walks the old chart using the old MaxLineNum, because the file has
                    // not been read yet; the parser overwrites MaxLineNum afterwards.
                    for (int lineCounter = 0; lineCounter < GLOBAL.MaxLineNum; lineCounter++)
                    {

                        // Removes each subdivision line of this bar line from canvas2, using the
                        // old per-line count.
                        for ( int smallCounter = 0; smallCounter < GLOBAL.SmallBarNum[lineCounter]; smallCounter++)
                        {
                            canvas2.Children.Remove(GLOBAL.SmallBar[lineCounter][smallCounter]);
                        }

                        // Resets only the notes the old chart counted for this line; -1 in every
                        // index field means no rectangle is linked to the note.
                        for (int noteCounter = 0; noteCounter < GLOBAL.noteNum1Bar[lineCounter]; noteCounter++)
                        {
                            GLOBAL.noteInfo[lineCounter][noteCounter].bpm = 0;
                            GLOBAL.noteInfo[lineCounter][noteCounter].LongLength = 0;
                            GLOBAL.noteInfo[lineCounter][noteCounter].note = 0;
                            GLOBAL.noteInfo[lineCounter][noteCounter].pos = 0;
                            GLOBAL.noteInfo[lineCounter][noteCounter].bpmIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].rIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].gIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].bIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].yIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].pIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].opIndex = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].w1Index = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].w2Index = -1;
                            GLOBAL.noteInfo[lineCounter][noteCounter].w3Index = -1;
                        }

                        // Each line falls back to a 4/4 meter at position 0 until the file
                        // supplies its own values.
                        GLOBAL.LinePos[lineCounter].Bunbo = 4;
                        GLOBAL.LinePos[lineCounter].Bunshi = 4;
                        GLOBAL.LinePos[lineCounter].Pos = 0;

                        canvas2.Children.Remove(GLOBAL.Bar[lineCounter]);
                        canvas2.Children.Remove(GLOBAL.LineLabel[lineCounter]);
                        // Resets the counts from the SmallBarDis in effect before loading; they
                        // are recomputed from the file's meter after parsing.
                        GLOBAL.SmallBarNum[lineCounter] = GLOBAL.SmallBarDis;
                        GLOBAL.MaxSmallBarNum[lineCounter] = GLOBAL.SmallBarDis;

                        GLOBAL.noteNum1Bar[lineCounter] = 0;

                        // Default values for the two NotePosCep fields; the file's line block
                        // overwrites them for each line it lists.
                        GLOBAL.NotePosCep[lineCounter].cep2 = 64;
                        GLOBAL.NotePosCep[lineCounter].cep3 = 3;

                    }
                    // Removes every note rectangle drawn so far, from index 0 up to the next free
                    // slot, and then zeroes the rectangle counters so new notes are placed from
                    // index 0.
                    for(int noteRectCounter = 0; noteRectCounter < GLOBAL.noteRectIndex; noteRectCounter++)
                    {
                        canvas2.Children.Remove(GLOBAL.note[noteRectCounter]);
                    }
                    GLOBAL.noteRectNum = 0;
                    GLOBAL.noteRectIndex = 0;
                    GLOBAL.MaxnoteRectIndex = 0;

                    // Parser state: loadBarPosNum is the next line index for meter data,
                    // readSection is 0 header, 1 meter block, 2 note counts, 3 note data, and
                    // noteLine/noteIndex are where the next note record is stored.
                    int loadBarPosNum = 0;
                    string readLine = "";
                    int readSection = 0;
                    int noteLine = 0;
                    int noteIndex = 0;
                    /*Shift JISとして開く*/
                    StreamReader readFile = new StreamReader(inFilePath, System.Text.Encoding.GetEncoding("Shift_JIS"));
                    // The finally block closes the reader even when a Parse call throws. The
                    // exception still leaves this method, and by then the old chart has already
                    // been cleared.
                    try
                    {
                        // Each text line is handled in turn. Header keys are checked before the
                        // section branches, so a data line is treated by its section only when its
                        // text before any '=' matches none of the keys.
                        while ((readLine = readFile.ReadLine()) != null)
                        {
                            /* LineMultiRate */
                            string[] readData = readLine.Split(new char[] { '=' }, 2);
                            // Split with a limit of 2 keeps any further '=' inside the value. A
                            // line without '=' gives a one-element array, and it is handled only
                            // by the section branches.
                            if (readData[0].CompareTo("LineMultiRate") == 0)
                            {
                                // The rate is rounded to the nearest integer by adding 0.5 and
                                // truncating. For example, 2.4 becomes 2, so BarDistance is twice
                                // BAR_DISTANCE_FUND and comboBox2 selects index 1.
                                GLOBAL.LineMultiRate = double.Parse(readData[1]);
                                GLOBAL.BarDistance = GLOBAL.BAR_DISTANCE_FUND * (int)(GLOBAL.LineMultiRate + 0.5);
                                comboBox2.SelectedIndex = (int)(GLOBAL.LineMultiRate + 0.5) - 1;
                            }
                            else if (readData[0].CompareTo("SmallBarDis") == 0)
                            {
                                // Read before the meter block is used, because the subdivision
                                // counts and line spacing computed after parsing divide by this
                                // value.
                                GLOBAL.SmallBarDis = int.Parse(readData[1]);
                            }
                            /* 楽曲データ読み込み */
                            else if (readData[0].CompareTo("music") == 0)
                            {
                                // The text header values are copied straight into their text
                                // boxes, with no checks.
                                music.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("musich") == 0)
                            {
                                musich.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("artist") == 0)
                            {
                                artist.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("designer") == 0)
                            {
                                designer.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("comment") == 0)
                            {
                                comment.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("bpm") == 0)
                            {
                                NumericTextBox1.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("bpmEx") == 0)
                            {
                                bpmEx.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("nann") == 0)
                            {
                                // The raw value is stored even if it matches none of the eight
                                // names; in that case comboBox3 keeps its current selection.
                                GLOBAL.nann = readData[1];
                                switch (readData[1])
                                {
                                    case "NovG5":
                                        // NovG5 through MstB5 map to combo indexes 0 to 7 in the
                                        // order listed.
                                        comboBox3.SelectedIndex = 0;
                                        break;
                                    case "NovB5":
                                        comboBox3.SelectedIndex = 1;
                                        break;
                                    case "RegG5":
                                        comboBox3.SelectedIndex = 2;
                                        break;
                                    case "RegB5":
                                        comboBox3.SelectedIndex = 3;
                                        break;
                                    case "ExpG5":
                                        comboBox3.SelectedIndex = 4;
                                        break;
                                    case "ExpB5":
                                        comboBox3.SelectedIndex = 5;
                                        break;
                                    case "MstG5":
                                        comboBox3.SelectedIndex = 6;
                                        break;
                                    case "MstB5":
                                        comboBox3.SelectedIndex = 7;
                                        break;
                                }
                            }
                            else if (readData[0].CompareTo("lv") == 0)
                            {
                                // The level text is copied as written in the file.
                                Lv.Text = readData[1];
                            }
                            else if (readData[0].CompareTo("MaxLineNum") == 0)
                            {
                                // Before this key appears, lines matching no header key are
                                // ignored; from here on, lines that are not headers go to the
                                // meter block.
                                GLOBAL.MaxLineNum = int.Parse(readData[1]);
                                readSection = 1;
                            }
                            /* ラインごとのデータ */
                            else if (readSection == 1)
                            {
                                // A blank line ends the meter block. Otherwise five
                                // space-separated integers give Bunshi, Bunbo, Pos, cep3 and cep2
                                // for the next line, in that order. For example, "3 4 576 3 64"
                                // sets a 3/4 line ending at y 576.
                                if (readLine == "")
                                {
                                    readSection = 2;
                                }
                                else
                                {
                                    string[] barData = readLine.Split(' ');
                                    GLOBAL.LinePos[loadBarPosNum].Bunshi = int.Parse(barData[0]);
                                    GLOBAL.LinePos[loadBarPosNum].Bunbo = int.Parse(barData[1]);
                                    GLOBAL.LinePos[loadBarPosNum].Pos = int.Parse(barData[2]);
                                    GLOBAL.NotePosCep[loadBarPosNum].cep3 = int.Parse(barData[3]);
                                    GLOBAL.NotePosCep[loadBarPosNum].cep2 = int.Parse(barData[4]);
                                }
                                // Also counts up on the blank line that ends the block, but the
                                // counter is not used after that.
                                loadBarPosNum++;
                            }
                            /* ラインごとの音ぶんのデータ数 */
                            else if (readSection == 2)
                            {
                                // The counts line comes before the blank line that closes this
                                // section. On that blank line, noteInfo is rebuilt from the counts
                                // just read, which discards any arrays left from the old chart.
                                if (readLine == "")
                                {
                                    readSection = 3;
                                    // Rounds the line count up to a multiple of 8. For MaxLineNum
                                    // 10, (9 / 8 + 1) * 8 = 16 rows of 16 entries are created, and
                                    // rows 10 to 15 stay unused.
                                    for (int sizeCount = 0; sizeCount < ((GLOBAL.MaxLineNum - 1) / 8 + 1) * 8; sizeCount++)
                                    {
                                        GLOBAL.noteInfo[sizeCount] = new NOTEINFO[16];
                                    }

                                    for (int sizeCount = 0; sizeCount < GLOBAL.MaxLineNum; sizeCount++)
                                    {
                                        // Only lines with more than 16 notes grow, to the next
                                        // multiple of 16 above the count. For example, 20 notes
                                        // gives (20 / 16 + 1) * 16 = 32 entries and 32 notes gives
                                        // 48, while exactly 16 keeps 16.
                                        if (GLOBAL.noteNum1Bar[sizeCount] > 16 && GLOBAL.noteNum1Bar[sizeCount] > 0)
                                        {
                                            Array.Resize(ref GLOBAL.noteInfo[sizeCount], ((GLOBAL.noteNum1Bar[sizeCount] / 16) + 1) * 16);
                                        }                                
                                    }
                                }
                                else
                                {
                                    // The single counts line must hold at least MaxLineNum
                                    // space-separated integers, one per line in order; any extra
                                    // values are ignored.
                                    string[] noteNums = readLine.Split(' ');
                                    for (int nums = 0; nums < GLOBAL.MaxLineNum; nums++)
                                    {
                                        GLOBAL.noteNum1Bar[nums] = int.Parse(noteNums[nums]);
                                    }
                                }
                            }
                            /* ほんまもんの音データ */
                            else if (readSection == 3)
                            {
                                // A blank line in the note section stops reading the file at once,
                                // so any lines after it are never parsed.
                                if (readLine == "")
                                {
                                    break;
                                }
                                else
                                {
                                    string[] noteData = readLine.Split(' ');
                                    while (GLOBAL.noteNum1Bar[noteLine] == 0)
                                    {
                                        noteLine++;
                                    }
                                    GLOBAL.noteInfo[noteLine][noteIndex].bpm = int.Parse(noteData[0]);
                                    GLOBAL.noteInfo[noteLine][noteIndex].note = int.Parse(noteData[1]);
                                    GLOBAL.noteInfo[noteLine][noteIndex].LongLength = int.Parse(noteData[2]);
                                    GLOBAL.noteInfo[noteLine][noteIndex].pos = int.Parse(noteData[3]);
                                    // Wraps the slot index at this line's count, and the wrap
                                    // moves storage on to the next line. This is why the counts
                                    // read earlier must match the number of records.
                                    noteIndex = (noteIndex + 1) % (GLOBAL.noteNum1Bar[noteLine]);
                                    if(noteIndex == 0)
                                    {
                                        noteLine++;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (readFile != null)
                            readFile.Dispose();
                    }
                    for (int ii = 0; ii < GLOBAL.MaxLineNum; ii++)
                    {
                        // The number of subdivisions scales with the meter. For example, 3/4 with
                        // SmallBarDis 16 gives 0.75 * 16 = 12 lines. The array is never smaller
                        // than THRESHOLD, so later edits have room up to that size.
                        GLOBAL.SmallBarNum[ii] = (int)(((double)GLOBAL.LinePos[ii].Bunshi / GLOBAL.LinePos[ii].Bunbo) * GLOBAL.SmallBarDis);
                        GLOBAL.MaxSmallBarNum[ii] = GLOBAL.SmallBarNum[ii];
                        if (GLOBAL.SmallBarNum[ii] > THRESHOLD)
                        {
                            GLOBAL.SmallBar[ii] = new System.Windows.Shapes.Line[GLOBAL.SmallBarNum[ii]];
                        }
                        else
                        {
                            GLOBAL.SmallBar[ii] = new System.Windows.Shapes.Line[THRESHOLD];
                        }
                    }

                    // The canvas ends one BarDistance below the last line's end position, so
                    // MaxLineNum must be at least 1 or this index is out of range.
                    double canvasHeight = GLOBAL.BarDistance + GLOBAL.LinePos[GLOBAL.MaxLineNum - 1].Pos;
                    canvas2.Height = canvasHeight;
                    // Resizes only the 10 column rectangles and 9 divider lines that exist; null
                    // entries are skipped. The dividers stop at the last line's Pos.
                    for (int tateCount = 0; tateCount < 10; tateCount++)
                    {
                        if (GLOBAL.tateRect[tateCount] != null)
                        {
                            GLOBAL.tateRect[tateCount].Height = canvasHeight;
                        }
                    }
                    for (int tateCount = 0; tateCount < 9; tateCount++)
                    {
                        if (GLOBAL.tateLine[tateCount] != null)
                        {
                            GLOBAL.tateLine[tateCount].Y2 = canvasHeight - GLOBAL.BarDistance;
                        }
                    }

                    for (int lineCounter = 0; lineCounter < GLOBAL.MaxLineNum; lineCounter++)
                    {

                        for (int smallCounter = 0; smallCounter < (int)(((double)GLOBAL.LinePos[lineCounter].Bunshi / GLOBAL.LinePos[lineCounter].Bunbo) * GLOBAL.SmallBarDis); smallCounter++)
                        {
                            int position = 0;
                            if (lineCounter == 0)
                            {
                                position = GLOBAL.BarDistance / GLOBAL.SmallBarDis * (smallCounter + 1);
                                // Every (SmallBarDis / 4)-th subdivision gets 0.5 instead of 0.15
                                // as the fifth DrawLine argument. With SmallBarDis 16 and
                                // BarDistance 384, lines fall at 24, 48 and so on, and every 4th
                                // one uses 0.5. A SmallBarDis below 4 makes this divisor 0 and
                                // throws.
                                if ((smallCounter + 1) % (GLOBAL.SmallBarDis / 4) == 0)
                                {
                                    GLOBAL.SmallBar[lineCounter][smallCounter] = DrawLine(0, position, 300, position, 0.5, 2);
                                }
                                else
                                {
                                    GLOBAL.SmallBar[lineCounter][smallCounter] = DrawLine(0, position, 300, position, 0.15, 2);
                                }
                            }
                            else
                            {
                                position = GLOBAL.LinePos[lineCounter - 1].Pos + GLOBAL.BarDistance / GLOBAL.SmallBarDis * (smallCounter + 1);
                                if ((smallCounter + 1) % (GLOBAL.SmallBarDis / 4) == 0)
                                {
                                    GLOBAL.SmallBar[lineCounter][smallCounter] = DrawLine(0, position, 300, position, 0.5, 2);
                                }
                                else
                                {
                                    GLOBAL.SmallBar[lineCounter][smallCounter] = DrawLine(0, position, 300, position, 0.15, 2);
                                }
                            }
                        }
                    }
                
                    /* ラインNo */
                    for (int lineCounter = 0; lineCounter < GLOBAL.MaxLineNum; lineCounter++)
                    {
                        string lineNumStr;
                        // Pads the number to three digits by appending it to zeros: 7 gives "007",
                        // 42 gives "042", and 123 or more is used as it is.
                        if (lineCounter < 10)
                        {
                            lineNumStr = "00";
                            lineNumStr = lineNumStr.Insert(2, lineCounter.ToString());
                        }
                        else if (lineCounter < 100)
                        {
                            lineNumStr = "0";
                            lineNumStr = lineNumStr.Insert(1, lineCounter.ToString());
                        }
                        else
                        {
                            lineNumStr = lineCounter.ToString();
                        }
                        if (lineCounter == 0)
                        {
                            // The label sits at the vertical middle of its line minus 40. For
                            // example, with the previous Pos 400 and this Pos 800, y = 400 + 200 -
                            // 40 = 560.
                            GLOBAL.LineLabel[lineCounter] = DrawText(100, GLOBAL.LinePos[0].Pos / 2 - 40, lineNumStr, 60, 0.05, Brushes.White, 1);
                        }
                        else
                        {
                            GLOBAL.LineLabel[lineCounter] = DrawText(100, GLOBAL.LinePos[lineCounter - 1].Pos + (GLOBAL.LinePos[lineCounter].Pos - GLOBAL.LinePos[lineCounter - 1].Pos) / 2 - 40, lineNumStr, 60, 0.05, Brushes.White, 1);
                        }
                        // The separator drawn at Pos uses 2.0 as the fifth DrawLine argument,
                        // against 0.5 or 0.15 for subdivisions, so each LinePos Pos is the lower
                        // edge of its line.
                        GLOBAL.Bar[lineCounter] = DrawLine(0, GLOBAL.LinePos[lineCounter].Pos, 300, GLOBAL.LinePos[lineCounter].Pos, 2.0, 2);
                    }

                    // Counts how many times GLOBAL.note has been grown during this load, so each
                    // 10000-slot block triggers at most one resize.
                    int loadNoteNum = 0;

                    /* ライン分ループ */
                    for (int lineCounter = 0; lineCounter < GLOBAL.MaxLineNum; lineCounter++)
                    {
                        int zeroBarY = 0;
                        if (lineCounter == 0)
                        {
                            zeroBarY = 0;
                        }
                        else
                        {
                            zeroBarY = GLOBAL.LinePos[lineCounter - 1].Pos;
                        }
                        /* 各ラインの音ループ */
                        for (int noteCounter = 0; noteCounter < GLOBAL.noteNum1Bar[lineCounter]; noteCounter++)
                        {
                            // pos is measured in 192 units per line. Multiplying before dividing
                            // keeps integer precision. For example, pos 96 with BarDistance 384
                            // gives 192 pixels below the line top.
                            int barPos = GLOBAL.noteInfo[lineCounter][noteCounter].pos * GLOBAL.BarDistance / 192 + zeroBarY;
                            int longLength = GLOBAL.noteInfo[lineCounter][noteCounter].LongLength;
                            // Every index is cleared before the lane checks. Each lane found sets
                            // its own field to the rectangle's slot in GLOBAL.note, which links
                            // the note to its shapes.
                            GLOBAL.noteInfo[lineCounter][noteCounter].bpmIndex = -1; /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].rIndex = -1;   /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].gIndex = -1;   /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].bIndex = -1;   /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].yIndex = -1;   /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].pIndex = -1;   /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].opIndex = -1;  /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].w1Index = -1;  /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].w2Index = -1;  /* インデックスのリセット */
                            GLOBAL.noteInfo[lineCounter][noteCounter].w3Index = -1;  /* インデックスのリセット */

                            /* TAP（アンカー） */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 0) == 1)
                            {
                                // The anchor lane is column x 0 to 29. Its tooltip shows the
                                // note's bpm, and its index goes in bpmIndex; long length does not
                                // stretch it.
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(0, barPos, 29, barPos + GLOBAL.NoteHeight, Brushes.Gray, 1);
                                GLOBAL.note[GLOBAL.noteRectIndex].ToolTip = GLOBAL.noteInfo[lineCounter][noteCounter].bpm.ToString();
                                GLOBAL.noteInfo[lineCounter][noteCounter].bpmIndex = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* R */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 1) == 1)
                            {
                                // Lanes R, G, B, Y and P take 30-pixel columns starting at x 30,
                                // 60, 90, 120 and 150.
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(30, barPos, 59, barPos + GLOBAL.NoteHeight, Brushes.Red, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].rIndex = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                // A positive LongLength stretches the rectangle by the same
                                // 192-unit scale as pos. For example, 48 units with BarDistance
                                // 384 gives a height of 96.
                                if (longLength > 0)
                                {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLength * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* G */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 2) == 1)
                            {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(60, barPos, 89, barPos + GLOBAL.NoteHeight, Brushes.Green, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].gIndex = GLOBAL.noteRectIndex;     /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                if (longLength > 0)
                                {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLength * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* B */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 3) == 1)
                            {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(90, barPos, 119, barPos + GLOBAL.NoteHeight, Brushes.Blue, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].bIndex = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                if (longLength > 0)
                                {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLength * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* Y */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 4) == 1)
                            {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(120, barPos, 149, barPos + GLOBAL.NoteHeight, Brushes.Yellow, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].yIndex = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                if (longLength > 0)
                                {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLength * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* P */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 5) == 1)
                            {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(150, barPos, 179, barPos + GLOBAL.NoteHeight, Brushes.Pink, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].pIndex = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                if (longLength > 0)
                                {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLength * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* OP */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 6) == 1)
                            {
                                // The OP rectangle spans x 33 to 177, across the R to P columns,
                                // and can also be stretched by LongLength.
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(33, barPos, 177, barPos + GLOBAL.NoteHeight, Brushes.Purple, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].opIndex = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                if (longLength > 0)
                                {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLength * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* W1 */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 7) == 1)
                            {
                                // W1, W2 and W3 use columns starting at x 210, 240 and 270 and
                                // never take LongLength, so they always keep the height
                                // DrawRectangle gives them.
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(210, barPos, 239, barPos + GLOBAL.NoteHeight, Brushes.LightGreen, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].w1Index = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }

                            /* W2 */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 8) == 1)
                            {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(240, barPos, 269, barPos + GLOBAL.NoteHeight, Brushes.LightSalmon, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].w2Index = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }
                        
                            /* W3 */
                            if (GetNote(GLOBAL.noteInfo[lineCounter][noteCounter].note, 9) == 1)
                            {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(270, barPos, 299, barPos + GLOBAL.NoteHeight, Brushes.LightBlue, 1);
                                GLOBAL.noteInfo[lineCounter][noteCounter].w3Index = GLOBAL.noteRectIndex;   /* インデックスのセット */
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += onMouseRectRClick;    /* 右クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += onMouseRectLClick;     /* 左クリックメニューを追加 */
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;           /* 右クリックメニューを追加 */
                                GLOBAL.noteRectIndex++;                                                       /* ノート用の四角配列をシフト */
                            }
                                    
                            // MaxnoteRectIndex keeps the highest slot count reached, which the
                            // growth check below uses.
                            if (GLOBAL.noteRectIndex > GLOBAL.MaxnoteRectIndex)
                            {
                                GLOBAL.MaxnoteRectIndex = GLOBAL.noteRectIndex;
                            }

                            // Grows GLOBAL.note once the high-water mark passes 9900 within its
                            // 10000 block. For example, at 9901 the array becomes 20000 slots and
                            // loadNoteNum becomes 1, so 9950 later does not resize again. The
                            // 100-slot margin covers the at most ten rectangles the next note can
                            // add.
                            if (GLOBAL.MaxnoteRectIndex > GLOBAL.MaxnoteRectIndex / 10000 * 10000 + 9900)
                            {
                                if (loadNoteNum == GLOBAL.MaxnoteRectIndex / 10000)
                                {
                                    loadNoteNum++;
                                    Array.Resize(ref GLOBAL.note, (GLOBAL.MaxnoteRectIndex / 10000 + 2) * 10000);
                                }
                            }
                        }
                    }
                    // Done only after every note has been drawn; a freshly loaded chart counts as
                    // saved, and the title is rebuilt from the new state.
                    GLOBAL.MustSave = 0;
                    ChangeTitle();
                }
            }
        }
    }
}
