/*
 * Imports a DTX chart into the editor's shared GLOBAL state and redraws the canvas for it. After
 * an optional discard prompt and a file picker, it clears the measures, note entries and note
 * rectangles of the previous chart, asks through Window3 which part to read, and parses the
 * Shift_JIS file header by header into local buffers: per-measure channel strings, measure length
 * factors and a tempo table. Those buffers are then spread over a common slot grid per measure,
 * turned into noteInfo entries with a summed note value and a position in 192ths, and drawn as
 * measure lines, labels and clickable rectangles. If parsing leaves Lv.Text empty, the editor is
 * instead reset to a blank eight-measure chart.
 */
namespace GuitarationCreator {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : Window {

        /// <summary>
        /// Handles the open-DTX command and does all the work inline, in the order reset, parse,
        /// build, draw; it ends with MustSave at 1 after an import, or at 0 when the chosen part
        /// has no data.
        /// </summary>
        private void FileOpenDtxCommandExecuted(object sender, System.Windows.RoutedEventArgs e) {
            // ユーザに確認するメッセージの表示
            int ynselect = 1;
            // The prompt appears only when MustSave is 1; otherwise ynselect keeps its default of
            // 1 and the import goes ahead without asking.
            if (GLOBAL.MustSave == 1) {
                String message = "編集中のデータがあります。\n内容を破棄してもよろしいでしょうか？";
                String title = "確認";
                MessageBoxButton buttons = MessageBoxButton.YesNoCancel;
                MessageBoxImage icon = MessageBoxImage.Warning;
                MessageBoxResult result;
                result = System.Windows.MessageBox.Show(message, title, buttons, icon);
                // Only Yes continues; No and Cancel both set ynselect to 0, so either one leaves
                // the current chart untouched.
                switch (result) {
                    case MessageBoxResult.Yes:
                        ynselect = 1;
                        break;

                    case MessageBoxResult.No:
                        ynselect = 0;
                        break;

                    case MessageBoxResult.Cancel:
                        ynselect = 0;
                        break;
                }
            }
            
            if (ynselect == 1) {
                // ファイルを開くダイアログテーブルの作成
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.FileName = ""; // デフォルトのファイル名
                dialog.DefaultExt = ".dtx"; // テキストの規定の拡張子
                dialog.Filter = "DTX Files|*.dtx"; // テキスト ドキュメント *.で始まるとエラー

                // ファイルを開くダイアログを表示
                Nullable<bool> result;
                // ShowDialog returns a nullable bool and only an explicit true continues, so
                // closing the picker leaves all state as it was, even after the user agreed to
                // discard.
                result = dialog.ShowDialog();

                if ((result == true)) {
                    String FilePath = dialog.FileName;
                    int i, j;
                    // The reset walks the old MaxLineNum measures, before that count is recomputed
                    // below, and reads each measure's old SmallBarNum and noteNum1Bar before the
                    // same pass overwrites them, so this order must be kept.
                    for (i = 0; i < GLOBAL.MaxLineNum; i++) {
                        for (j = 0; j < GLOBAL.SmallBarNum[i]; j++) {
                            GLOBAL.SmallBar[i][j].Visibility = Visibility.Collapsed;
                        }

                        for (j = 0; j < GLOBAL.noteNum1Bar[i]; j++) {
                            GLOBAL.noteInfo[i][j].bpm = 0;
                            GLOBAL.noteInfo[i][j].LongLength = 0;
                            GLOBAL.noteInfo[i][j].note = 0;
                            GLOBAL.noteInfo[i][j].pos = 0;
                            // -1 marks a column with no rectangle, the same value the draw pass
                            // uses for columns it leaves empty.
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

                        // Each measure falls back to 4/4 at position 0; the blank-chart branch
                        // relies on these 4/4 values to lay out its eight default measures.
                        GLOBAL.LinePos[i].Bunbo = 4;
                        GLOBAL.LinePos[i].Bunshi = 4;
                        GLOBAL.LinePos[i].Pos = 0;

                        GLOBAL.Bar[i].Visibility = Visibility.Collapsed;
                        GLOBAL.LineLabel[i].Visibility = Visibility.Collapsed;

                        // SmallBarDis is what the draw-pass formula Bunshi / Bunbo * SmallBarDis
                        // gives for a 4/4 measure.
                        GLOBAL.SmallBarNum[i] = GLOBAL.SmallBarDis;
                        GLOBAL.MaxSmallBarNum[i] = GLOBAL.SmallBarDis;

                        GLOBAL.noteNum1Bar[i] = 0;
                        GLOBAL.NotePosCep[i].cep2 = 64;
                        GLOBAL.NotePosCep[i].cep3 = 3;

                        // Lv.Text is cleared so that, after parsing, an empty value shows that no
                        // GLEVEL or BLEVEL header for the chosen part was read.
                        Lv.Text = "";
                    }
                    // Every rectangle created so far, up to noteRectIndex, is hidden, then the
                    // three counters restart at 0 so the draw pass refills GLOBAL.note from its
                    // start.
                    for (i = 0; i < GLOBAL.noteRectIndex; i++) {
                        GLOBAL.note[i].Visibility = Visibility.Collapsed;
                    }
                    GLOBAL.noteRectNum = 0;
                    GLOBAL.noteRectIndex = 0;
                    GLOBAL.MaxnoteRectIndex = 0;

                    String line = "";
                    int noteIndex = 0;
                    String ch = "";
                    // Buffers cover measure numbers 0 to 495 and tempo indices below 1300; header
                    // lines outside these ranges are skipped during parsing.
                    String[][] Measure = new String[496][];
                    double[] sizeMeasure = new double[496];
                    int[] listBpm = new int[1300];
                    // tmpLine ends up holding the measure number of the last numeric header read,
                    // which later decides MaxLineNum; tmpa and tmpb are reused as scratch
                    // counters.
                    int tmpLine = 0, tmpa = 0, tmpb = 0;
                    Window3 window3 = new Window3();
                    // The dialog is modal, so the part choice is known before the file is opened.
                    window3.ShowDialog();

                    // ch is the channel's first character to accept: "2" when radio_guitar is
                    // checked, otherwise "A"; it also selects whether GLEVEL or BLEVEL is read.
                    if (window3.radio_guitar.IsChecked == true) {
                        ch = "2";
                    }
                    else {
                        ch = "A";
                    }

                    // "NoInput" marks a channel slot with no data, and each measure's length
                    // factor starts at 1 until a channel 02 header changes it.
                    for (i = 0; i < 496; i++) {
                        sizeMeasure[i] = 1;
                        Measure[i] = new String[10];
                        for (j = 0; j < 10; j++) {
                            Measure[i][j] = "NoInput";
                        }
                    }

                    // The file is read line by line as Shift_JIS text; the using block closes the
                    // reader even if parsing throws.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(FilePath, System.Text.Encoding.GetEncoding("Shift_JIS"))) {
                        while ((line = sr.ReadLine()) != null) {
                            // Splitting with a limit of 2 keeps any later colons inside the value
                            // part.
                            String[] temp = line.Split(new char[] { ':' }, 2);
                            // Only keys starting with # are handled; an empty key is excluded
                            // first so Substring(0, 1) has a character to read.
                            if (temp[0].CompareTo("") != 0 && temp[0].Substring(0, 1).CompareTo("#") == 0) {
                                // Replace strips every #, not just the leading one, so the
                                // comparisons below see the bare key.
                                temp[0] = temp[0].Replace("#", "");
                                if (temp.Length == 2) {
                                    temp[1] = temp[1].Trim();
                                }
                                if (temp[0].CompareTo("TITLE") == 0) {
                                    music.Text = temp[1];
                                }
                                else if (temp[0].CompareTo("ARTIST") == 0) {
                                    designer.Text = temp[1];
                                }
                                else if (temp[0].CompareTo("BPM") == 0) {
                                    // NumericTextBox1 gets the tempo truncated to an integer while
                                    // bpmEx keeps the text as written: 145.5 gives 145 and 145.5.
                                    NumericTextBox1.Text = ((int)(Double.Parse(temp[1]))).ToString();
                                    bpmEx.Text = temp[1];
                                }
                                else if (ch.CompareTo("2") == 0 && temp[0].CompareTo("GLEVEL") == 0) {
                                    // 「.」抜き
                                    if (temp[1].Length >= 2) {
                                        // Only the first two characters are used, joined by a dot:
                                        // 75 gives 7.5 and 750 also gives 7.5; a single character
                                        // such as 5 gives 0.5, and an empty value 0.0.
                                        Lv.Text = temp[1].Substring(0, 1) + "." + temp[1].Substring(1, 1);
                                    }
                                    else if (temp[1].Length == 1) {
                                        Lv.Text = "0." + temp[1];
                                    }
                                    else {
                                        Lv.Text = "0.0";
                                    }
                                }
                                else if (ch.CompareTo("A") == 0 && temp[0].CompareTo("BLEVEL") == 0) {
                                    // 「.」抜き
                                    if (temp[1].Length >= 2) {
                                        // Same formatting as the GLEVEL branch, used for BLEVEL
                                        // when ch is A, so Lv.Text only ever gets the value for
                                        // the chosen part.
                                        Lv.Text = temp[1].Substring(0, 1) + "." + temp[1].Substring(1, 1);
                                    }
                                    else if (temp[1].Length == 1) {
                                        Lv.Text = "0." + temp[1];
                                    }
                                    else {
                                        Lv.Text = "0.0";
                                    }
                                }
                                else if (Char.IsDigit(temp[0], 0)) {
                                    // A key starting with a digit is read as three measure digits
                                    // and two channel characters, so key 00312 gives measure 3 and
                                    // channel 12. The measure number is parsed before the range
                                    // check, so tmpLine can exceed 495.
                                    tmpLine = Int32.Parse(temp[0].Substring(0, 3));
                                    temp[0].Substring(3, 1);
                                    temp[0].Substring(4, 1);
                                    if (tmpLine < 496) {
                                        // Channel 02 sets the length factor of this measure and of
                                        // every later one, so a later 02 line overrides from its
                                        // own measure onwards and the order of lines in the file
                                        // matters.
                                        if (temp[0].Substring(3, 2).CompareTo("02") == 0) {
                                            for (i = tmpLine; i < 496; i++) {
                                                sizeMeasure[i] = Double.Parse(temp[1]);
                                            }
                                        }
                                        else if (temp[0].Substring(3, 1).CompareTo(ch) == 0) {
                                            // A channel whose first character equals ch is stored
                                            // by its second digit, 0 to 9: with ch 2, channel 25
                                            // of measure m lands in Measure[m][5]. A later line
                                            // for the same slot replaces the earlier one.
                                            Measure[tmpLine][Int32.Parse(temp[0].Substring(4, 1))] = temp[1];
                                        }
                                        else if (temp[0].Substring(3, 2).CompareTo("08") == 0) {
                                            // Channel 08 goes to slot 9 whichever part is chosen;
                                            // its two-character values are later read as indices
                                            // into listBpm.
                                            Measure[tmpLine][9] = temp[1];
                                        }
                                    }
                                }
                                else if (temp[0].Substring(0, 3).CompareTo("BPM") == 0) {
                                    // The two characters after BPM are read as a base-36 number
                                    // using 0-9 and A-Z, first digit times 36 plus second: 1A
                                    // gives 1 * 36 + 10 = 46.
                                    char[] tmpchara = temp[0].Substring(3, 2).ToCharArray();
                                    if (tmpchara[0] <= '9' && tmpchara[0] >= '0') {
                                        tmpb = (tmpchara[0] - '0') * 36;
                                    }
                                    else {
                                        tmpb = (tmpchara[0] - 'A' + 10) * 36;
                                    }
                                    if (tmpchara[1] <= '9' && tmpchara[1] >= '0') {
                                        tmpb += tmpchara[1] - '0';
                                    }
                                    else {
                                        tmpb += tmpchara[1] - 'A' + 10;
                                    }
                                    // Indices of 1300 or more are dropped; the tempo is stored
                                    // rounded by adding 0.5 before truncating, so 150.6 becomes
                                    // 151.
                                    if (tmpb < 1300) {
                                        listBpm[tmpb] = (int)(Double.Parse(temp[1]) + 0.5);
                                    }
                                }
                            }
                        }
                    }

                    // Empty Lv.Text means no GLEVEL or BLEVEL header for the chosen part was seen;
                    // the import then falls back to a blank eight-measure chart instead of
                    // building notes.
                    if (Lv.Text == "") {
                        // The message tells the user that the chosen part has no chart.
                        System.Windows.MessageBox.Show("そのパートに譜面がありません");
                        GLOBAL.MaxLineNum = 8;
                        // With every measure reset to 4/4, each Pos is the running end of a
                        // measure: BarDistance for measure 0, twice that for measure 1, up to
                        // eight times it for measure 7.
                        GLOBAL.LinePos[0].Pos = GLOBAL.BarDistance * GLOBAL.LinePos[0].Bunshi / GLOBAL.LinePos[0].Bunbo;
                        for (i = 1; i < 8; i = i + 1) {
                            GLOBAL.LinePos[i].Pos = GLOBAL.LinePos[i - 1].Pos + GLOBAL.BarDistance * GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo;
                        }

                        //画面表示
                        double ydis = GLOBAL.BarDistance + GLOBAL.LinePos[7].Pos;

                        // The canvas gets one extra BarDistance beyond the last measure end; the
                        // tateRect heights follow it and the tateLine ends stop one BarDistance
                        // short of it.
                        canvas2.Height = ydis;
                        for (i = 0; i < 10; i++) {
                            if (GLOBAL.tateRect[i] != null) {
                                GLOBAL.tateRect[i].Height = ydis;
                            }
                        }
                        for (i = 0; i < 9; i++) {
                            if (GLOBAL.tateLine[i] != null) {
                                GLOBAL.tateLine[i].Y2 = ydis - GLOBAL.BarDistance;
                            }
                        }

                        //小節線
                        for (i = 0; i < 8; i++) {
                            // The loop bound is the same formula the main path stores as
                            // SmallBarNum, which for 4/4 gives SmallBarDis lines per measure.
                            for (j = 0; j < (int)((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo * GLOBAL.SmallBarDis); j++) {
                                if (i == 0) {
                                    // Line j of a measure sits (j + 1) * (BarDistance /
                                    // SmallBarDis) below the measure start, which is 0 for measure
                                    // 0 and the previous Pos otherwise; the division is integer.
                                    int tmpint = GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);
                                    if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0) {
                                        GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.5, 2);
                                    }
                                    else {
                                        GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.15, 2);
                                    }
                                }
                                else {
                                    int tmpint = GLOBAL.LinePos[i - 1].Pos + GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);
                                    if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0) {
                                        GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.5, 2);
                                    }
                                    else {
                                        GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.15, 2);
                                    }
                                }
                            }
                        }
                        for (i = 0; i < 8; i++) {
                            String lineNumStr;
                            // Labels are padded to three digits by inserting the number after
                            // zeros: 7 gives 007 and 12 gives 012.
                            if (i < 10) {
                                lineNumStr = "00";
                                lineNumStr = lineNumStr.Insert(2, i.ToString());
                            }
                            else if (i < 100) {
                                lineNumStr = "0";
                                lineNumStr = lineNumStr.Insert(1, i.ToString());
                            }
                            else {
                                lineNumStr = i.ToString();
                            }

                            
                            // Each label sits midway between the previous Pos and its own, moved
                            // up by 40.
                            if (i == 0) {
                                GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[0].Pos / 2 - 40, lineNumStr, 60, 0.05, Brushes.White, 1);
                            }
                            else {
                                GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[i - 1].Pos + (GLOBAL.LinePos[i].Pos - GLOBAL.LinePos[i - 1].Pos) / 2 - 40, lineNumStr, 60, 0.05, Brushes.White, 1);
                            }
                            // Bar[i] is drawn at the end position of measure i.
                            GLOBAL.Bar[i] = DrawLine(0, GLOBAL.LinePos[i].Pos, 300, GLOBAL.LinePos[i].Pos, 2, 2);
                        }

                        //情報のクリア
                        GLOBAL.FileName = "";
                        // The metadata fields go back to editor defaults, including tempo 120,
                        // comboBox3 index 4 and Lv.Text 1.00, and MustSave 0 marks the blank chart
                        // as having nothing to save.
                        music.Text = "";
                        musich.Text = "";
                        artist.Text = "";
                        designer.Text = "";
                        comment.Text = "";
                        NumericTextBox1.Text = "120";
                        bpmEx.Text = "";
                        comboBox3.SelectedIndex = 4;
                        Lv.Text = "1.00";
                        GLOBAL.MustSave = 0;

                        // ChangeTitle is called before returning, as on the import path.
                        ChangeTitle();
                        return;
                    }

                    // The measure count is rounded up to a multiple of 8 from the last numeric
                    // header's measure, capped at 495: a last header for measure 13 gives (13 / 8
                    // + 1) * 8 = 16 measures, and 495 gives 496.
                    GLOBAL.MaxLineNum = (Math.Min(tmpLine, 495) / 8 + 1) * 8;
                    for (i = 0; i < GLOBAL.MaxLineNum; i = i + 1) {
                        // Bunshi is the length factor in 192ths, rounded up by adding 0.9999: a
                        // factor of 0.75 gives 144 and a factor of 1 gives 192.
                        GLOBAL.LinePos[i].Bunshi = (int)(sizeMeasure[i] * 192 + 0.9999); //分子は小数の場合ありうる
                        GLOBAL.LinePos[i].Bunbo = 192; //DTXは4分音符を192で表現する
                        if (i == 0) {
                            // Because Bunbo is 192, Bunshi * 192 / Bunbo equals Bunshi, so Pos is
                            // the running sum of Bunshi: two full measures end at 192 and 384.
                            GLOBAL.LinePos[i].Pos = GLOBAL.LinePos[i].Bunshi * 192 / GLOBAL.LinePos[i].Bunbo;
                        }
                        else {
                            GLOBAL.LinePos[i].Pos = GLOBAL.LinePos[i - 1].Pos + GLOBAL.LinePos[i].Bunshi * 192 / GLOBAL.LinePos[i].Bunbo;
                        }

                        //ロング検索用の変数初期化
                        GLOBAL.NotePosCep[i].cep3 = 3; //long
                        // cep3 and cep2 start at 3 and 64 for each measure and are later folded
                        // through gcd with every non-zero note position of that measure.
                        GLOBAL.NotePosCep[i].cep2 = 64; //short

                    }

                    // passData holds ten rows per measure: rows 0 to 8 hold 1 or 0 per slot, row 9
                    // holds a decoded listBpm index or 0. The rows are resized, not recreated, for
                    // each measure.
                    int[][] passData = new int[10][];
                    for (tmpLine = 0; tmpLine < GLOBAL.MaxLineNum; tmpLine++) {
                        //等分数の探索
                        tmpb = 1;
                        // tmpb becomes the common slot count, folding lcm over each filled
                        // channel's number of two-character pairs starting from 1; a measure with
                        // no data keeps tmpb at 1.
                        for (j = 0; j <= 9; j++) {
                            if (Measure[tmpLine][j] != "NoInput") {
                                tmpb = lcm(Measure[tmpLine][j].Length / 2, tmpb);
                            }
                        }
                        for (j = 0; j <= 9; j++) {
                            // Array.Resize creates the row when it is null and otherwise keeps old
                            // contents, but the loop below writes every slot of the row before
                            // anything reads it.
                            Array.Resize(ref passData[j], tmpb);

                            tmpa = 0;
                            // Each of a channel's n pairs is spread over div = tmpb / n slots: the
                            // pair fills the first slot and the next div - 1 slots get 0 by
                            // advancing k inside the inner loop. With tmpb 8 and a four-pair
                            // string, the pairs land in slots 0, 2, 4 and 6.
                            for (int k = 0; k < tmpb; k++) {
                                if (Measure[tmpLine][j] != "NoInput") {
                                    int div = tmpb / (Measure[tmpLine][j].Length / 2);
                                    // A pair of 00 is an empty slot; any other pair marks a note,
                                    // except in row 9, where the pair is read as a base-36 listBpm
                                    // index like the BPM header keys.
                                    if (Measure[tmpLine][j].Substring(tmpa * 2, 2).CompareTo("00") == 0) {
                                        passData[j][k] = 0;
                                    }
                                    else {
                                        if (j != 9) {
                                            passData[j][k] = 1;
                                        }
                                        else {
                                            char[] tmpchara = Measure[tmpLine][j].Substring(tmpa * 2, 2).ToCharArray();
                                            if (tmpchara[0] <= '9' && tmpchara[0] >= '0') {
                                                passData[j][k] = (tmpchara[0] - '0') * 36;
                                            }
                                            else {
                                                passData[j][k] = (tmpchara[0] - 'A' + 10) * 36;
                                            }
                                            if (tmpchara[1] <= '9' && tmpchara[1] >= '0') {
                                                passData[j][k] += tmpchara[1] - '0';
                                            }
                                            else {
                                                passData[j][k] += tmpchara[1] - 'A' + 10;
                                            }
                                        }
                                    }

                                    tmpa++;
                                    for (int l = 0; l < div - 1; l++) {
                                        k++;
                                        passData[j][k] = 0;
                                    }
                                }
                                else {
                                    // Channels without data get 0 in every slot.
                                    passData[j][k] = 0;
                                }
                            }
                        }

                        // Each measure's noteInfo array is replaced with a fresh 16-entry array,
                        // grown below when more notes are found.
                        GLOBAL.noteInfo[tmpLine] = new MainWindow.NOTEINFO[16];

                        int noteNum = 0;
                        // Counts slots with at least one note: a slot counts once if any of rows 0
                        // to 8 is 1, or, when none is, if row 9 is non-zero; the break keeps a
                        // slot with several notes from being counted twice.
                        for (i = 0; i < tmpb; i++) {
                            for (j = 0; j < 9; j++) {
                                if (passData[j][i] == 1) {
                                    noteNum++;
                                    break;
                                }
                                else if (j == 8 && passData[9][i] != 0) {
                                    noteNum++;
                                }
                            }
                        }
                        GLOBAL.noteNum1Bar[tmpLine] = noteNum;

                        if (GLOBAL.noteNum1Bar[tmpLine] > 16 && GLOBAL.noteNum1Bar[tmpLine] > 0) {
                            // The array grows to the next multiple of 16 above the count: 17 notes
                            // give (17 / 16 + 1) * 16 = 32 entries.
                            Array.Resize(ref GLOBAL.noteInfo[tmpLine], (GLOBAL.noteNum1Bar[tmpLine] / 16 + 1) * 16);
                        }

                        noteIndex = 0;
                        // Fills one noteInfo entry per counted slot, walking slots in order;
                        // noteIndex advances only on slots with a note, so the reset made for an
                        // empty slot is simply redone for the next slot.
                        for (i = 0; i < tmpb; i++) {
                            GLOBAL.noteInfo[tmpLine][noteIndex].note = 0;
                            // bpm starts at -1 and gets a listBpm value only when row 9 has data
                            // in this slot.
                            GLOBAL.noteInfo[tmpLine][noteIndex].bpm = -1;
                            int flag = 0;
                            for (j = 0; j < 10; j++) {
                                if (passData[j][i] != 0) {
                                    flag = 1;
                                    // Position is in 192ths of a full measure scaled by the length
                                    // factor and rounded: with factor 1, tmpb 8 and slot 3, pos =
                                    // 192 * 3 / 8 = 72.
                                    GLOBAL.noteInfo[tmpLine][noteIndex].pos = (int)(192 * sizeMeasure[tmpLine] * i / tmpb + 0.5);
                                    GLOBAL.noteInfo[tmpLine][noteIndex].LongLength = 0;
                                    // The note value adds per row: 64 for row 0; 8, 4 and 2 for
                                    // rows 1, 2 and 4; their sums 12, 10, 6 and 14 for rows 3, 5,
                                    // 6 and 7; 128 for row 8 and 1 for row 9. Several rows in one
                                    // slot add up in the same entry.
                                    if (j == 0) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 64; //通常の0 ただしDrumsもあり。
                                    }
                                    else if (j == 1) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 8;
                                    }
                                    else if (j == 2) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 4;
                                    }
                                    else if (j == 3) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 12;
                                    }
                                    else if (j == 4) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 2;
                                    }
                                    else if (j == 5) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 10;
                                    }
                                    else if (j == 6) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 6;
                                    }
                                    else if (j == 7) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 14;
                                    }
                                    else if (j == 8) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 128;
                                    }
                                    else if (j == 9) {
                                        GLOBAL.noteInfo[tmpLine][noteIndex].note += 1;
                                        // Row 9 holds the index decoded from a channel 08 pair, so
                                        // bpm becomes the BPM header value with that index, or 0
                                        // if no such header was read.
                                        GLOBAL.noteInfo[tmpLine][noteIndex].bpm = listBpm[passData[j][i]];
                                    }
                                }
                            }
                            if (flag == 1) {
                                // Only non-zero positions enter the gcd folds, so a note at the
                                // measure start leaves cep3 and cep2 unchanged.
                                if (GLOBAL.noteInfo[tmpLine][noteIndex].pos != 0) {
                                    GLOBAL.NotePosCep[tmpLine].cep3 = gcd(GLOBAL.NotePosCep[tmpLine].cep3, GLOBAL.noteInfo[tmpLine][noteIndex].pos);
                                    GLOBAL.NotePosCep[tmpLine].cep2 = gcd(GLOBAL.NotePosCep[tmpLine].cep2, GLOBAL.noteInfo[tmpLine][noteIndex].pos);
                                }

                                noteIndex++;
                            }

                            // Stopping once noteIndex reaches the count keeps the reset at the top
                            // of the loop from writing entry noteNum1Bar, which lies past the end
                            // of the array when the count is exactly 16.
                            if (GLOBAL.noteNum1Bar[tmpLine] == noteIndex) {
                                break;
                            }
                        }
                    }


                    //画面表示
                    for (i = 0; i < GLOBAL.MaxLineNum; i++) {
                        // SmallBarNum is the measure's share of SmallBarDis, truncated: with
                        // SmallBarDis 16 and Bunshi 144, 144 / 192 * 16 = 12.
                        GLOBAL.SmallBarNum[i] = (int)((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo * GLOBAL.SmallBarDis);
                        GLOBAL.MaxSmallBarNum[i] = GLOBAL.SmallBarNum[i];
                        // The line array is never shorter than THRESHOLD entries, and longer only
                        // when SmallBarNum exceeds it.
                        if (GLOBAL.SmallBarNum[i] > THRESHOLD) {
                            GLOBAL.SmallBar[i] = new System.Windows.Shapes.Line[GLOBAL.SmallBarNum[i]];
                        }
                        else {
                            GLOBAL.SmallBar[i] = new System.Windows.Shapes.Line[THRESHOLD];
                        }
                    }
                    // As in the blank-chart branch, the canvas extends one BarDistance past the
                    // end of the last measure.
                    double ydis2 = GLOBAL.BarDistance + GLOBAL.LinePos[GLOBAL.MaxLineNum - 1].Pos;
                    canvas2.Height = ydis2;
                    for (i = 0; i < 10; i++) {
                        if (GLOBAL.tateRect[i] != null) {
                            GLOBAL.tateRect[i].Height = ydis2;
                        }
                    }
                    for (i = 0; i < 9; i++) {
                        if (GLOBAL.tateLine[i] != null) {
                            GLOBAL.tateLine[i].Y2 = ydis2 - GLOBAL.BarDistance;
                        }
                    }

                    //小節線
                    for (i = 0; i < GLOBAL.MaxLineNum; i++) {
                        // Same subdivision drawing as the blank-chart branch, now over all
                        // MaxLineNum measures with each one's own Bunshi / Bunbo ratio.
                        for (j = 0; j < (int)((double)GLOBAL.LinePos[i].Bunshi / GLOBAL.LinePos[i].Bunbo * GLOBAL.SmallBarDis); j++) {
                            if (i == 0) {
                                int tmpint = GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);
                                if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0) {
                                    GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.5, 2);
                                }
                                else {
                                    GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.15, 2);
                                }
                            }
                            else {
                                int tmpint = GLOBAL.LinePos[i - 1].Pos + GLOBAL.BarDistance / GLOBAL.SmallBarDis * (j + 1);
                                if ((j + 1) % (GLOBAL.SmallBarDis / 4) == 0) {
                                    GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.5, 2);
                                }
                                else {
                                    GLOBAL.SmallBar[i][j] = DrawLine(0, tmpint, 300, tmpint, 0.15, 2);
                                }
                            }
                        }
                    }
                    // Labels and end lines use the same layout as the blank chart; numbers from
                    // 100 up are shown as they are.
                    for (i = 0; i < GLOBAL.MaxLineNum; i++) {
                        String lineNumStr;
                        if (i < 10) {
                            lineNumStr = "00";
                            lineNumStr = lineNumStr.Insert(2, i.ToString());
                        }
                        else if (i < 100) {
                            lineNumStr = "0";
                            lineNumStr = lineNumStr.Insert(1, i.ToString());
                        }
                        else {
                            lineNumStr = i.ToString();
                        }
                        

                        if (i == 0) {
                            GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[0].Pos / 2 - 40, lineNumStr, 60, 0.05, Brushes.White, 1);
                        }
                        else {
                            GLOBAL.LineLabel[i] = DrawText(100, GLOBAL.LinePos[i - 1].Pos + (GLOBAL.LinePos[i].Pos - GLOBAL.LinePos[i - 1].Pos) / 2 - 40, lineNumStr, 60, 0.05, Brushes.White, 1);
                        }
                        GLOBAL.Bar[i] = DrawLine(0, GLOBAL.LinePos[i].Pos, 300, GLOBAL.LinePos[i].Pos, 2, 2);
                    }

                    // loadNoteNum counts how many times GLOBAL.note has been grown during this
                    // import.
                    int loadNoteNum = 0;
                    int initialPos;
                    for (i = 0; i < GLOBAL.MaxLineNum; i++) {
                        // initialPos is where the measure starts: 0 for the first measure, the
                        // previous measure's end otherwise.
                        if (i == 0) {
                            initialPos = 0;
                        }
                        else {
                            initialPos = GLOBAL.LinePos[i - 1].Pos;
                        }

                        for (j = 0; j < GLOBAL.noteNum1Bar[i]; j++) {
                            // A note's vertical place is its 192ths position scaled to BarDistance
                            // with integer division, plus the measure start: pos 96 with
                            // BarDistance 200 adds 100.
                            int xypos = GLOBAL.noteInfo[i][j].pos * GLOBAL.BarDistance / 192 + initialPos;
                            int longLen = GLOBAL.noteInfo[i][j].LongLength;
                            // All ten rectangle index fields start at -1, so a column without a
                            // rectangle keeps -1.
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
                            // For each of the ten columns whose GetNote check on the note value
                            // gives 1, a rectangle is created in the next GLOBAL.note slot, its
                            // index is stored in the matching noteInfo field, both mouse-up
                            // handlers and the shared context menu are attached, and noteRectIndex
                            // advances by one.
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 0) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(0, xypos, 30 - 1, xypos + GLOBAL.NoteHeight, Brushes.Gray, 1);
                                // Only the column 0 rectangle gets a tooltip, the entry's bpm,
                                // which is -1 when the slot had no row 9 data.
                                GLOBAL.note[GLOBAL.noteRectIndex].ToolTip = GLOBAL.noteInfo[i][j].bpm.ToString();
                                GLOBAL.noteInfo[i][j].bpmIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                GLOBAL.noteRectIndex++;
                            }
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 1) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(30, xypos, 60 - 1, xypos + GLOBAL.NoteHeight, Brushes.Red, 1);
                                GLOBAL.noteInfo[i][j].rIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;

                                // Columns 1 to 6 take their height from LongLength scaled to
                                // BarDistance when it is positive; columns 0 and 7 to 9 have no
                                // such step.
                                if (longLen > 0) {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLen * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;
                            }
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 2) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(60, xypos, 90 - 1, xypos + GLOBAL.NoteHeight, Brushes.Green, 1);
                                GLOBAL.noteInfo[i][j].gIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                if (longLen > 0) {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLen * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;
                            }
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 3) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(90, xypos, 120 - 1, xypos + GLOBAL.NoteHeight, Brushes.Blue, 1);
                                GLOBAL.noteInfo[i][j].bIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                if (longLen > 0) {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLen * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;
                            }
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 4) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(120, xypos, 150 - 1, xypos + GLOBAL.NoteHeight, Brushes.Yellow, 1);
                                GLOBAL.noteInfo[i][j].yIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                if (longLen > 0) {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLen * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;
                            }
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 5) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(150, xypos, 180 - 1, xypos + GLOBAL.NoteHeight, Brushes.Pink, 1);
                                GLOBAL.noteInfo[i][j].pIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                if (longLen > 0) {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLen * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;
                            }
                            if (GetNote(GLOBAL.noteInfo[i][j].note, 6) == 1) {
                                // Column 6 spans x 33 to 177, across the five columns from 30 to
                                // 179, instead of a 30-wide column of its own.
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(33, xypos, 177, xypos + GLOBAL.NoteHeight, Brushes.Purple, 1);
                                GLOBAL.noteInfo[i][j].opIndex = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                if (longLen > 0) {
                                    GLOBAL.note[GLOBAL.noteRectIndex].Height = longLen * GLOBAL.BarDistance / 192;
                                }
                                GLOBAL.noteRectIndex++;
                            }

                            if (GetNote(GLOBAL.noteInfo[i][j].note, 7) == 1) {
                                // Columns 7 to 9 sit at x 210 to 299, leaving 180 to 209 empty.
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(210, xypos, 240 - 1, xypos + GLOBAL.NoteHeight, Brushes.LightGreen, 1);
                                GLOBAL.noteInfo[i][j].w1Index = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                GLOBAL.noteRectIndex++;
                            }

                            if (GetNote(GLOBAL.noteInfo[i][j].note, 8) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(240, xypos, 270 - 1, xypos + GLOBAL.NoteHeight, Brushes.LightSalmon, 1);
                                GLOBAL.noteInfo[i][j].w2Index = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                GLOBAL.noteRectIndex++;
                            }

                            if (GetNote(GLOBAL.noteInfo[i][j].note, 9) == 1) {
                                GLOBAL.note[GLOBAL.noteRectIndex] = DrawRectangle(270, xypos, 300 - 1.0, xypos + GLOBAL.NoteHeight, Brushes.LightBlue, 1);
                                GLOBAL.noteInfo[i][j].w3Index = GLOBAL.noteRectIndex;
                                GLOBAL.note[GLOBAL.noteRectIndex].StrokeThickness = 0.5;
                                GLOBAL.note[GLOBAL.noteRectIndex].Stroke = System.Windows.Media.Brushes.Black;
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseRightButtonUp += new MouseButtonEventHandler(onMouseRectRClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].MouseLeftButtonUp += new MouseButtonEventHandler(onMouseRectLClick);
                                GLOBAL.note[GLOBAL.noteRectIndex].ContextMenu = GLOBAL.menuListBox;
                                GLOBAL.noteRectIndex++;
                            }

                            // MaxnoteRectIndex keeps the highest noteRectIndex reached.
                            if (GLOBAL.noteRectIndex > GLOBAL.MaxnoteRectIndex) {
                                GLOBAL.MaxnoteRectIndex = GLOBAL.noteRectIndex;
                            }
                            // GLOBAL.note grows in blocks of 10000 once the high mark passes 9900
                            // within the current block: at 9901, 9901 / 10000 is 0 and loadNoteNum
                            // is 0, so the array becomes 20000 long and loadNoteNum becomes 1,
                            // which blocks another resize until 19901. Each note adds at most ten
                            // rectangles between checks.
                            if (GLOBAL.MaxnoteRectIndex > GLOBAL.MaxnoteRectIndex / 10000 * 10000 + 9900 && loadNoteNum == GLOBAL.MaxnoteRectIndex / 10000) {
                                loadNoteNum++;
                                Array.Resize(ref GLOBAL.note, (GLOBAL.MaxnoteRectIndex / 10000 + 2) * 10000);
                            }
                        }
                    }

                    // Unlike the blank-chart branch, the imported chart has no file name and
                    // MustSave 1, so it counts as unsaved work.
                    GLOBAL.FileName = "";
                    GLOBAL.MustSave = 1;
                    ChangeTitle();
                }
            }
        }
    }
}
