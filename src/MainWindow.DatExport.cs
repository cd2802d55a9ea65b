/*
 * Exports the chart edited in this window to a text .dat file and a .info metadata file when the
 * export button is clicked. The handler first checks the BPM and level boxes. It then walks each
 * bar in GLOBAL: it prunes that bar's note entries (which also changes the editor's data and hides
 * note elements), sorts them, and steps through the bar on a grid where a 4/4 bar is 192 ticks. As
 * it goes it appends tokens for meter changes, tempo changes, lane letters, ties, rests and end
 * marks. Hold length, the hold's end mark and the current meter are kept outside the bar loop, so
 * a hold can tie across bar lines and a meter token is written only when the meter changes. The
 * output folder is named from the song title, and an existing .dat file is replaced only after the
 * user confirms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Interop;
using System.IO;

namespace GuitarationCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {


        /// <summary>
        /// Runs the whole export on the UI thread: validation, building the chart text in outBuff,
        /// then the file writes. Nothing is written unless both the BPM check and the level check
        /// pass. Both checks always run, so the user may see two messages.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)//dat出力ボタンがクリックされた場合
        {
            // Tracks the previous bar's meter across the bar loop so that a 'z' token is written
            // only on a change.
            PosAndHaku r;

            // The whole chart text is built up here and written in one call at the end. The header
            // is complete once the rounded BPM is appended.
            String outBuff = "bpm=";
            // Holds the lane letters of the note being written; for some combinations they are
            // later replaced by a single letter.
            String buff1;
            // End mark (w, s or x) of the hold currently being tied. It is written when the hold
            // runs out, which can happen in a later bar, so it lives outside the bar loop.
            String buff2 = "";
            // Ticks left in the current hold. It outlives a single bar, so a hold longer than the
            // rest of its bar keeps being tied at the start of the next bar. A new note with lanes
            // 1 to 6 resets it to 0.
            int hold = 0;
            // Stays 1 only if every input check passes.
            int flag = 1;
            // Set to 1 only while a trailing rest run has been written, so the dangling '^' is
            // trimmed once.
            int outhaku = 0;
            // Tick count still to be covered by duration tokens in the current greedy run; every
            // branch below reuses it.
            int zurasu = 0;

            // Note values usable in durations. Value v lasts 192 / v ticks, so 1 is 192 ticks, 8
            // is 24, 64 is 3 and 192 is 1. Each greedy loop below scans from the front and takes
            // the first value that fits, so 36 ticks become 8 then 16 (24 + 12). The last entry is
            // 1 tick, so any positive remainder always finds a fit, which is what lets the while
            // loops end.
            int[] hakuConst = { 1, 2, 4, 8, 12, 16, 24, 32, 48, 64, 96, 192 };

            /*入力チェック*/
            double dtmpbpm;
            // The text is parsed as a double, so decimal input is accepted even though the message
            // asks for an integer. Non-numeric text takes the else branch.
            if (double.TryParse(NumericTextBox1.Text, out dtmpbpm))
            {
                if (dtmpbpm < 1.0)
                {
                    MessageBox.Show("BPMは1以上の整数で入力してください");
                    flag = 0;
                }
                else
                {
                    // Adds 0.5 before truncating, so 150.4 writes bpm=150 and 150.5 writes
                    // bpm=151.
                    outBuff += (int)(dtmpbpm + 0.5);
                }
            }
            else
            {
                MessageBox.Show("BPMは1以上の数値で入力してください");
                flag = 0;
            }

            double dLevel;
            // The level must parse and must not be negative. The .info file later parses Lv.Text
            // again instead of using dLevel.
            if (double.TryParse(Lv.Text, out dLevel))
            {
                if (dLevel < 0.0)
                {
                    MessageBox.Show("Lvは0.00以上の数値を入力してください");
                    flag = 0;
                }
                else
                {
                    // Truncates to two decimals: 3.456 becomes 345 / 100 = 3.45.
                    dLevel = (double)((int)(dLevel * 100)) / 100;
                }
            }
            else
            {
                MessageBox.Show("Lvは数値で入力してください");
                flag = 0;
            }
            /*入力チェック*/

            if (flag == 1)
            {
                // Closes the bpm line and opens the note section. Each bar then adds one line
                // ending in ';'.
                outBuff += ";\r\n\r\nnote=\r\n";

                // Starts the meter at 4/4, so the first bar writes a 'z' token only if its meter
                // differs.
                r.Bunshi = 4;
                r.Bunbo = 4;
                // One pass per bar: prune its entries, sort them, write any meter change, then
                // write its grid line.
                for (int j = 0; j < GLOBAL.MaxLineNum; j++)
                {
                    // The upper bound is read again on every pass because the while loop below
                    // shrinks noteNum1Bar[j] as it removes entries.
                    for (int idx = 0; idx < GLOBAL.noteNum1Bar[j]; idx++)
                    {
                        // Removes entries for which GetNote(note, 0, 6) returns 0. It has to be a
                        // while because the swap moves the bar's last entry into slot idx, and
                        // that entry must be checked too. The idx != count test stops the loop
                        // once the removed tail is reached. At most one of the three w indexes is
                        // cleared per removal, and the element it points to in GLOBAL.note is
                        // hidden.
                        while (GetNote(GLOBAL.noteInfo[j][idx].note, 0, 6) == 0 && idx != GLOBAL.noteNum1Bar[j])
                        {
                            //ないはずだが両方のロング片1つのノーツの処理
                            if (GLOBAL.noteInfo[j][idx].w1Index != -1)
                            {
                                GLOBAL.note[GLOBAL.noteInfo[j][idx].w1Index].Visibility = Visibility.Hidden;
                                DeleteNote(ref GLOBAL.noteInfo[j][idx].note, 7);
                                GLOBAL.noteInfo[j][idx].w1Index = -1;

                            }
                            else if (GLOBAL.noteInfo[j][idx].w2Index != -1)
                            {
                                GLOBAL.note[GLOBAL.noteInfo[j][idx].w2Index].Visibility = Visibility.Hidden;
                                DeleteNote(ref GLOBAL.noteInfo[j][idx].note, 8);
                                GLOBAL.noteInfo[j][idx].w2Index = -1;
                            }
                            else if (GLOBAL.noteInfo[j][idx].w3Index != -1)
                            {
                                GLOBAL.note[GLOBAL.noteInfo[j][idx].w3Index].Visibility = Visibility.Hidden;
                                DeleteNote(ref GLOBAL.noteInfo[j][idx].note, 9);
                                GLOBAL.noteInfo[j][idx].w3Index = -1;
                            }
                            // Moves the entry past the end of the live range and shrinks the
                            // count. This disturbs the order, which is why the bar is sorted
                            // before it is written.
                            Swap<NOTEINFO>(ref GLOBAL.noteInfo[j][idx], ref GLOBAL.noteInfo[j][GLOBAL.noteNum1Bar[j] - 1]);
                            GLOBAL.noteNum1Bar[j]--;
                        }
                        // Entries kept here that return 0 for 1 to 6 go to the tempo and rest
                        // branches below, which never write w, s or x, so the w marker is dropped
                        // and its element hidden.
                        if (GetNote(GLOBAL.noteInfo[j][idx].note, 1, 6) == 0 && idx != GLOBAL.noteNum1Bar[j])//通常レーン1つのない時の処理
                        {
                            if (GLOBAL.noteInfo[j][idx].w1Index != -1)
                            {
                                GLOBAL.note[GLOBAL.noteInfo[j][idx].w1Index].Visibility = Visibility.Hidden;
                                DeleteNote(ref GLOBAL.noteInfo[j][idx].note, 7);
                                GLOBAL.noteInfo[j][idx].w1Index = -1;

                            }
                            else if (GLOBAL.noteInfo[j][idx].w2Index != -1)
                            {
                                GLOBAL.note[GLOBAL.noteInfo[j][idx].w2Index].Visibility = Visibility.Hidden;
                                DeleteNote(ref GLOBAL.noteInfo[j][idx].note, 8);
                                GLOBAL.noteInfo[j][idx].w2Index = -1;
                            }
                            else if (GLOBAL.noteInfo[j][idx].w3Index != -1)
                            {
                                GLOBAL.note[GLOBAL.noteInfo[j][idx].w3Index].Visibility = Visibility.Hidden;
                                DeleteNote(ref GLOBAL.noteInfo[j][idx].note, 9);
                                GLOBAL.noteInfo[j][idx].w3Index = -1;
                            }
                        }
                    }

                    // The loop below pairs entries with ticks in index order (k only moves forward
                    // while i rises), so the entries must be in ascending pos order when this
                    // returns.
                    QuickSort(GLOBAL.noteInfo[j], GLOBAL.noteNum1Bar[j]);

                    // Writes a 'z' meter token only when this bar's Bunshi/Bunbo differ from the
                    // previous bar's; for example, going from 4/4 to 3/4 writes z3/4;.
                    if (GLOBAL.LinePos[j].Bunshi != r.Bunshi || GLOBAL.LinePos[j].Bunbo != r.Bunbo)
                    {
                        r.Bunshi = GLOBAL.LinePos[j].Bunshi;
                        r.Bunbo = GLOBAL.LinePos[j].Bunbo;
                        outBuff += "z" + r.Bunshi + "/" + r.Bunbo + ";\r\n";
                    }


                    buff1 = "";

                    // k indexes the bar's entries and i is the tick. Both restart at 0 for each
                    // bar, unlike hold and buff2.
                    int k = 0;
                    int i = 0;

                    // Grid step in ticks for this bar. It must be positive, because it is both a
                    // divisor and the loop step.
                    int nCep = GLOBAL.NotePosCep[j].cep2 * GLOBAL.NotePosCep[j].cep3;

                    // Default length token used by a bare 'o' and by lane letters. It is 192 /
                    // nCep, so a step of 12 ticks writes l16 and a step of 16 writes l12.
                    outBuff += "l" + (192 / nCep) + " ";



                    // Bar length in ticks is 192 * Bunshi / Bunbo with integer division: 4/4 gives
                    // 192, 3/4 gives 144, 7/8 gives 168. Branches that write explicit durations
                    // move i themselves. They set it to a target minus nCep, so the increment
                    // lands exactly on the target, or to the bar length, which ends the bar.
                    for (; i < (192 * r.Bunshi / r.Bunbo); i += nCep)
                    {
                        // Set when a tempo entry has continued a pending hold, so the plain-rest
                        // branch below is skipped for that entry.
                        Boolean Hold = false;
                        // An entry sits exactly on this tick. k is the next unused entry and moves
                        // on once per match, at the end of this branch.
                        if (GLOBAL.noteInfo[j][k].pos == i && GLOBAL.noteNum1Bar[j] != 0)
                        {
                            // Tempo entry: writes 'q' and the entry's bpm before anything else at
                            // this tick.
                            if (GetNote(GLOBAL.noteInfo[j][k].note, 0) == 1)
                            {
                                outBuff += "q" + GLOBAL.noteInfo[j][k].bpm + " ";
                                // A hold from an earlier note is still running through this tempo
                                // change. It is continued in the '^N' form, with a leading '^' on
                                // each segment, because the tie is already open. The next entry is
                                // k + 1, since k is this entry.
                                if (hold > 0)
                                {
                                    Hold = true;

                                    // The hold ends inside this bar when the ticks left in the bar
                                    // are at least the hold. Otherwise the else branches tie only
                                    // up to the next entry or the bar end and leave the rest in
                                    // hold.
                                    if ((192 * r.Bunshi / r.Bunbo - i) >= hold)//ひとかたまり
                                    {
                                        if (k != (GLOBAL.noteNum1Bar[j] - 1))//最後のノーツじゃない場合
                                        {
                                            // Ticks from here to the next entry. If the hold is
                                            // longer than that, only this gap is tied, hold keeps
                                            // the excess, and i jumps so the loop lands on the
                                            // next entry.
                                            zurasu = GLOBAL.noteInfo[j][k + 1].pos - i;
                                            if ((hold - zurasu) > 0)//次のノーツまでにホールドが終わらない場合
                                            {
                                                while (zurasu > 0)
                                                {
                                                    for (int l = 0; l < hakuConst.Length; l++)
                                                    {
                                                        if (zurasu >= (192 / hakuConst[l]))
                                                        {
                                                            zurasu -= 192 / hakuConst[l];
                                                            outBuff += "^" + hakuConst[l];
                                                            hold -= 192 / hakuConst[l];
                                                            break;
                                                        }
                                                    }
                                                }
                                                // Minus nCep because the for increment adds it back,
                                                // which lands i on the next entry's pos.
                                                i = GLOBAL.noteInfo[j][k + 1].pos - nCep;
                                            }
                                            else//次のノーツまでにホールドが終わる場合
                                            {
                                                // The hold ends before the next entry: tie out the
                                                // rest of the hold while advancing i, write the
                                                // stored end mark, then fill the gap to the next
                                                // entry with explicit 'oN' rests.
                                                do
                                                {
                                                    for (int l = 0; l < hakuConst.Length; l++)
                                                    {
                                                        if (hold >= (192 / hakuConst[l]))
                                                        {
                                                            outBuff += "^" + hakuConst[l];
                                                            hold -= 192 / hakuConst[l];
                                                            i += 192 / hakuConst[l];
                                                            break;
                                                        }
                                                    }
                                                }
                                                while (hold > 0);
                                                // buff2 is the end mark chosen when the hold
                                                // started; it may be empty.
                                                outBuff += buff2;
                                                while (GLOBAL.noteInfo[j][k + 1].pos - i > 0)
                                                {
                                                    for (int l = 0; l < hakuConst.Length; l++)
                                                    {
                                                        if (GLOBAL.noteInfo[j][k + 1].pos - i >= (192 / hakuConst[l]))
                                                        {
                                                            outBuff += "o" + hakuConst[l];
                                                            i += 192 / hakuConst[l];

                                                            break;
                                                        }
                                                    }
                                                }
                                                // Undoes the coming loop increment so that i equals
                                                // the next entry's pos on the next pass.
                                                i -= nCep;
                                            }
                                        }
                                        else//最後のノーツならこっち
                                        {
                                            // Last entry in the bar: tie out the hold, write its
                                            // end mark, then rest up to the bar length, which also
                                            // ends the for loop. For example, in 4/4 a 24-tick
                                            // hold at tick 120 writes ^8, then o4 for the last 48
                                            // ticks.
                                            while (hold > 0)//ホールドが残る以上ループ
                                            {
                                                for (int l = 0; l < hakuConst.Length; l++)//ホールドから引けるだけ引く
                                                {
                                                    if (hold >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                    {
                                                        outBuff += "^" + hakuConst[l];
                                                        hold -= 192 / hakuConst[l];
                                                        i += 192 / hakuConst[l];
                                                        break;
                                                    }
                                                }
                                            }
                                            outBuff += buff2;
                                            while ((192 * r.Bunshi / r.Bunbo) - i > 0)
                                            {
                                                for (int l = 0; l < hakuConst.Length; l++)
                                                {
                                                    if ((192 * r.Bunshi / r.Bunbo) - i >= (192 / hakuConst[l]))
                                                    {
                                                        i += 192 / hakuConst[l];
                                                        outBuff += "o" + hakuConst[l];
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }//ホールドが次の小節に届かない
                                    else if (k != (GLOBAL.noteNum1Bar[j] - 1))
                                    {
                                        // The hold runs past the bar line: tie only up to the next
                                        // entry. hold keeps the remainder, which can carry into
                                        // the next bar.
                                        zurasu = GLOBAL.noteInfo[j][k + 1].pos - i;
                                        while (zurasu > 0)//0になるまで休符を入れる
                                        {
                                            for (int l = 0; l < hakuConst.Length; l++)
                                            {
                                                if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                {
                                                    zurasu -= 192 / hakuConst[l];
                                                    outBuff += "^" + hakuConst[l];
                                                    hold -= 192 / hakuConst[l];
                                                    break;
                                                }
                                            }
                                        }
                                        i = GLOBAL.noteInfo[j][k + 1].pos - nCep;
                                    }
                                    else//最後のノーツの場合(小節の最後のノーツ)
                                    {
                                        // No entry follows: tie to the bar end and carry the rest
                                        // of hold into the next bar.
                                        zurasu = (192 * r.Bunshi / r.Bunbo) - i;
                                        while (zurasu > 0)//0になるまで休符を入れる
                                        {
                                            for (int l = 0; l < hakuConst.Length; l++)
                                            {
                                                if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                {
                                                    zurasu -= 192 / hakuConst[l];
                                                    outBuff += "^" + hakuConst[l];
                                                    hold -= 192 / hakuConst[l];
                                                    break;
                                                }
                                            }
                                        }
                                        // Setting i to the bar length ends this bar's loop.
                                        i = (192 * r.Bunshi / r.Bunbo);
                                    }
                                }
                            }
                            // An entry for which GetNote over 1 to 6 returns 1 is a new note. It
                            // cuts off any pending hold, and that hold's end mark is not written.
                            if (GetNote(GLOBAL.noteInfo[j][k].note, 1, 6) == 1)
                            {

                                if (hold > 0) hold = 0;
                                buff1 = "";
                                // Collects one letter per set lane in the fixed order r, g, b, y,
                                // p, k for lanes 1 to 6. This makes the string for a chord unique,
                                // so the switch can match it.
                                if (GetNote(GLOBAL.noteInfo[j][k].note, 1) == 1)
                                {
                                    buff1 += "r";
                                }
                                if (GetNote(GLOBAL.noteInfo[j][k].note, 2) == 1)
                                {
                                    buff1 += "g";
                                }
                                if (GetNote(GLOBAL.noteInfo[j][k].note, 3) == 1)
                                {
                                    buff1 += "b";
                                }
                                if (GetNote(GLOBAL.noteInfo[j][k].note, 4) == 1)
                                {
                                    buff1 += "y";
                                }
                                if (GetNote(GLOBAL.noteInfo[j][k].note, 5) == 1)
                                {
                                    buff1 += "p";
                                }
                                if (GetNote(GLOBAL.noteInfo[j][k].note, 6) == 1)
                                {
                                    buff1 += "k";
                                }
                                // Some two- and three-lane chords have a one-letter code; for
                                // example, lanes 1 and 2 give 'rg', which is written as f.
                                // Combinations not listed keep their letter string and are
                                // bracketed below.
                                switch (buff1)
                                {
                                    case "rg":
                                        buff1 = "f";
                                        break;
                                    case "gb":
                                        buff1 = "v";
                                        break;
                                    case "by":
                                        buff1 = "h";
                                        break;
                                    case "yp":
                                        buff1 = "n";
                                        break;
                                    case "rb":
                                        buff1 = "u";
                                        break;
                                    case "gy":
                                        buff1 = "j";
                                        break;
                                    case "bp":
                                        buff1 = "m";
                                        break;
                                    case "rgb":
                                        buff1 = "e";
                                        break;
                                    case "gby":
                                        buff1 = "d";
                                        break;
                                    case "byp":
                                        buff1 = "c";
                                        break;
                                }


                                // A long note: it opens a hold whose length in ticks is
                                // LongLength.
                                if (GLOBAL.noteInfo[j][k].LongLength != 0)
                                {
                                    hold = GLOBAL.noteInfo[j][k].LongLength;


                                    // The '!' inside the brackets marks the note as held. Even a
                                    // single lane is bracketed here, as in [r!] or [f!].
                                    outBuff += "[" + buff1 + "!]";
                                    buff2 = "";

                                    // End mark for the hold, written when it runs out. If several
                                    // of 7, 8 and 9 are set, the later test wins, so x beats s and
                                    // s beats w.
                                    if (GetNote(GLOBAL.noteInfo[j][k].note, 7) == 1) { buff2 = "w"; }
                                    if (GetNote(GLOBAL.noteInfo[j][k].note, 8) == 1) { buff2 = "s"; }
                                    if (GetNote(GLOBAL.noteInfo[j][k].note, 9) == 1) { buff2 = "x"; }

                                    // Durations here use the 'N^' form: each segment is followed
                                    // by '^' and the final '^' is cut off, because the first
                                    // segment after [..!] must not start with a tie. Example in
                                    // 4/4 with nCep 12: a 36-tick hold at tick 24, with the next
                                    // entry at 96, writes [g!]8^16, then the mark, then o8o16 for
                                    // the 36 rest ticks. i ends at 84, so the loop lands on 96.
                                    if ((192 * r.Bunshi / r.Bunbo - i) >= hold)//ひとかたまり
                                    {

                                        if (k != (GLOBAL.noteNum1Bar[j] - 1))//最後のノーツじゃない場合
                                        {
                                            zurasu = GLOBAL.noteInfo[j][k + 1].pos - i;
                                            if ((hold - zurasu) > 0)//次のノーツまでにホールドが終わらない場合
                                            {
                                                while (zurasu > 0)
                                                {
                                                    for (int l = 0; l < hakuConst.Length; l++)
                                                    {
                                                        if (zurasu >= (192 / hakuConst[l]))
                                                        {
                                                            zurasu -= 192 / hakuConst[l];
                                                            outBuff += hakuConst[l] + "^";
                                                            hold -= 192 / hakuConst[l];
                                                            break;
                                                        }
                                                    }
                                                }
                                                i = GLOBAL.noteInfo[j][k + 1].pos - nCep;
                                                // Drops the trailing '^' of the last segment. The
                                                // remaining hold is later continued with leading '^'
                                                // tokens.
                                                outBuff = outBuff.Remove(outBuff.Length - 1);
                                            }
                                            else//次のノーツまでにホールドが終わる場合
                                            {
                                                do
                                                {
                                                    for (int l = 0; l < hakuConst.Length; l++)
                                                    {
                                                        if (hold >= (192 / hakuConst[l]))
                                                        {
                                                            outBuff += hakuConst[l] + "^";
                                                            hold -= 192 / hakuConst[l];
                                                            i += 192 / hakuConst[l];
                                                            break;
                                                        }
                                                    }
                                                }
                                                while (hold > 0);
                                                // Cuts the dangling '^' before the end mark, so the
                                                // hold text ends on a number.
                                                outBuff = outBuff.Remove(outBuff.Length - 1);
                                                outBuff += buff2;
                                                while (GLOBAL.noteInfo[j][k + 1].pos - i > 0)
                                                {
                                                    for (int l = 0; l < hakuConst.Length; l++)
                                                    {
                                                        if (GLOBAL.noteInfo[j][k + 1].pos - i >= (192 / hakuConst[l]))
                                                        {
                                                            outBuff += "o" + hakuConst[l];
                                                            i += 192 / hakuConst[l];

                                                            break;
                                                        }
                                                    }
                                                }
                                                i -= nCep;
                                            }
                                        }
                                        else//最後のノーツならこっち
                                        {
                                            while (hold > 0)//ホールドが残る以上ループ
                                            {
                                                for (int l = 0; l < hakuConst.Length; l++)//ホールドから引けるだけ引く
                                                {
                                                    if (hold >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                    {
                                                        outBuff += hakuConst[l] + "^";
                                                        hold -= 192 / hakuConst[l];
                                                        i += 192 / hakuConst[l];
                                                        break;
                                                    }
                                                }
                                            }
                                            // Same trimming before the end mark, for the bar's
                                            // last entry.
                                            outBuff = outBuff.Remove(outBuff.Length - 1);
                                            outBuff += buff2;
                                            while ((192 * r.Bunshi / r.Bunbo) - i > 0)
                                            {
                                                for (int l = 0; l < hakuConst.Length; l++)
                                                {
                                                    if ((192 * r.Bunshi / r.Bunbo) - i >= (192 / hakuConst[l]))
                                                    {
                                                        i += 192 / hakuConst[l];
                                                        outBuff += "o" + hakuConst[l];
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }//ホールドが次の小節に届かない
                                    else if (k != (GLOBAL.noteNum1Bar[j] - 1))//最後のノーツでない時
                                    {
                                        zurasu = GLOBAL.noteInfo[j][k + 1].pos - i;
                                        while (zurasu > 0)//0になるまで休符を入れる
                                        {
                                            for (int l = 0; l < hakuConst.Length; l++)
                                            {
                                                if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                {
                                                    zurasu -= 192 / hakuConst[l];
                                                    outBuff += hakuConst[l] + "^";
                                                    hold -= 192 / hakuConst[l];
                                                    break;
                                                }
                                            }
                                        }
                                        // Ties up to the next entry only; the rest of hold carries
                                        // on through later entries or bars.
                                        outBuff = outBuff.Remove(outBuff.Length - 1);
                                        i = GLOBAL.noteInfo[j][k + 1].pos - nCep;
                                    }
                                    else//最後のノーツの場合(小節の最後のノーツ)
                                    {
                                        // The hold crosses the bar line with no entry after it.
                                        // For example, in 4/4 a 48-tick hold at tick 168 writes 8
                                        // here and leaves hold at 24. If no entry sits at the next
                                        // bar's tick 0, that bar then starts with ^8 from the hold
                                        // > 0 branch.
                                        zurasu = (192 * r.Bunshi / r.Bunbo) - i;
                                        while (zurasu > 0)//0になるまで休符を入れる
                                        {
                                            for (int l = 0; l < hakuConst.Length; l++)
                                            {
                                                if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                {
                                                    zurasu -= 192 / hakuConst[l];
                                                    outBuff += hakuConst[l] + "^";
                                                    hold -= 192 / hakuConst[l];
                                                    break;
                                                }
                                            }
                                        }
                                        outBuff = outBuff.Remove(outBuff.Length - 1);
                                        i = (192 * r.Bunshi / r.Bunbo);
                                    }




                                }
                                else if (buff1.Length == 1)
                                {
                                    // Single-letter notes, including the mapped chords, are
                                    // written bare.
                                    outBuff += buff1;
                                }
                                else
                                {
                                    // Other chords are written in brackets without '!', as in
                                    // [ry].
                                    outBuff += "[" + buff1 + "]";
                                }
                                // Short notes: a note that is not last takes the default 'l'
                                // length, while the bar's last note is stretched to the bar end.
                                if (GLOBAL.noteInfo[j][k].LongLength == 0)
                                {
                                    if (k == (GLOBAL.noteNum1Bar[j] - 1))//最後のノーツでダブレかスラらしい時
                                    {
                                        // Stretches the note with 'N^' segments; for example, a
                                        // note at tick 144 in 4/4 gets 4 (48 ticks). The trailing
                                        // '^' is removed after the loop.
                                        zurasu = (192 * r.Bunshi / r.Bunbo) - i;
                                        while (zurasu > 0)//0になるまで休符を入れる
                                        {
                                            for (int l = 0; l < hakuConst.Length; l++)
                                            {
                                                if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                                {
                                                    zurasu -= 192 / hakuConst[l];
                                                    outBuff += hakuConst[l] + "^";
                                                    break;
                                                }
                                            }
                                        }
                                        i = (192 * r.Bunshi / r.Bunbo);
                                        outBuff = outBuff.Remove(outBuff.Length - 1);
                                    }
                                    // Short notes get every end mark whose flag is set, written
                                    // after the note and any stretched length.
                                    if (GetNote(GLOBAL.noteInfo[j][k].note, 7) == 1) { outBuff += "w"; }
                                    if (GetNote(GLOBAL.noteInfo[j][k].note, 8) == 1) { outBuff += "s"; }
                                    if (GetNote(GLOBAL.noteInfo[j][k].note, 9) == 1) { outBuff += "x"; }
                                }
                            }
                            else if (Hold == false)
                            {
                                // A tempo-only entry with no hold to continue: otherwise it acts
                                // as an empty step.
                                if (k == (GLOBAL.noteNum1Bar[j] - 1))//最後のノーツの場合(小節の最後のノーツ)
                                {
                                    outhaku = 0;
                                    zurasu = (192 * r.Bunshi / r.Bunbo) - i;
                                    if (zurasu > 0)
                                    {
                                        outhaku = 1;
                                    }
                                    while (zurasu > 0)//0になるまで休符を入れる
                                    {
                                        // Each segment is written as 'o' plus 'N^'; for example,
                                        // 36 remaining ticks give o8^o16^, which is trimmed to
                                        // o8^o16.
                                        outBuff += "o";
                                        for (int l = 0; l < hakuConst.Length; l++)
                                        {
                                            if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                            {
                                                zurasu -= 192 / hakuConst[l];
                                                outBuff += hakuConst[l] + "^";
                                                break;
                                            }
                                        }
                                    }
                                    if (outhaku == 1)
                                    {
                                        i = (192 * r.Bunshi / r.Bunbo);//小節最後
                                        // Trims the last '^' and moves i to the bar end, which
                                        // finishes this bar.
                                        outBuff = outBuff.Remove(outBuff.Length - 1);
                                        outhaku = 0;
                                    }
                                }
                                else
                                {
                                    // Not the last entry: one bare rest for this grid step.
                                    outBuff += "o";
                                }
                            }
                            // The entry counts as used whether or not anything was written for it.
                            k++;
                        }
                        else if (hold > 0)
                        {
                            // No entry on this tick but a hold is pending: continue it with '^N'
                            // tokens. The target is entry k, the next unused one.
                            if ((192 * r.Bunshi / r.Bunbo - i) >= hold)//ひとかたまり
                            {
                                // Compared with the count itself, not count - 1, because k has not
                                // been used yet here. k equal to the count means the bar has no
                                // entries left.
                                if (k != (GLOBAL.noteNum1Bar[j]))//最後のノーツじゃない場合
                                {
                                    zurasu = GLOBAL.noteInfo[j][k].pos - i;
                                    if ((hold - zurasu) > 0)//次のノーツまでにホールドが終わらない場合
                                    {
                                        while (zurasu > 0)
                                        {
                                            for (int l = 0; l < hakuConst.Length; l++)
                                            {
                                                if (zurasu >= (192 / hakuConst[l]))
                                                {
                                                    zurasu -= 192 / hakuConst[l];
                                                    outBuff += "^" + hakuConst[l];
                                                    hold -= 192 / hakuConst[l];
                                                    break;
                                                }
                                            }
                                        }
                                        i = GLOBAL.noteInfo[j][k].pos - nCep;
                                        // continue skips the hold-ends code that follows, since
                                        // the hold outlasts the gap.
                                        continue;
                                    }//次のノーツまでにホールドが終わる
                                    // Reached only when the hold ends at or before entry k.
                                    do
                                    {
                                        for (int l = 0; l < hakuConst.Length; l++)
                                        {
                                            if (hold >= (192 / hakuConst[l]))
                                            {
                                                outBuff += "^" + hakuConst[l];
                                                hold -= 192 / hakuConst[l];
                                                i += 192 / hakuConst[l];
                                                break;
                                            }
                                        }
                                    }
                                    while (hold > 0);
                                    outBuff += buff2;
                                    while (GLOBAL.noteInfo[j][k].pos - i > 0)
                                    {
                                        for (int l = 0; l < hakuConst.Length; l++)
                                        {
                                            if (GLOBAL.noteInfo[j][k].pos - i >= (192 / hakuConst[l]))
                                            {
                                                outBuff += "o" + hakuConst[l];
                                                i += 192 / hakuConst[l];

                                                break;
                                            }
                                        }
                                    }
                                    // Lands on entry k's pos at the next increment; continue skips
                                    // the last-entry code below.
                                    i -= nCep;
                                    continue;

                                }//最後のノーツならこっち
                                // No entries remain: tie out the hold, write its end mark, and
                                // rest to the bar end.
                                while (hold > 0)//ホールドが残る以上ループ
                                {
                                    for (int l = 0; l < hakuConst.Length; l++)//ホールドから引けるだけ引く
                                    {
                                        if (hold >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                        {
                                            outBuff += "^" + hakuConst[l];
                                            hold -= 192 / hakuConst[l];
                                            i += 192 / hakuConst[l];
                                            break;
                                        }
                                    }
                                }
                                outBuff += buff2;
                                while ((192 * r.Bunshi / r.Bunbo) - i > 0)
                                {
                                    for (int l = 0; l < hakuConst.Length; l++)
                                    {
                                        if ((192 * r.Bunshi / r.Bunbo) - i >= (192 / hakuConst[l]))
                                        {
                                            i += 192 / hakuConst[l];
                                            outBuff += "o" + hakuConst[l];
                                            break;
                                        }
                                    }
                                }

                            }//ホールドが次の小節に届かない
                            else if (k != (GLOBAL.noteNum1Bar[j]))
                            {
                                // The hold overruns the bar: tie only up to entry k.
                                zurasu = GLOBAL.noteInfo[j][k].pos - i;
                                while (zurasu > 0)//0になるまで休符を入れる
                                {
                                    for (int l = 0; l < hakuConst.Length; l++)
                                    {
                                        if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                        {
                                            zurasu -= 192 / hakuConst[l];
                                            outBuff += "^" + hakuConst[l];
                                            hold -= 192 / hakuConst[l];
                                            break;
                                        }
                                    }
                                }
                                i = GLOBAL.noteInfo[j][k].pos - nCep;
                            }
                            else//最後のノーツの場合(小節の最後のノーツ)
                            {
                                // The hold overruns the bar and nothing is left: tie to the bar
                                // end and keep the remainder for the next bar.
                                zurasu = (192 * r.Bunshi / r.Bunbo) - i;
                                while (zurasu > 0)//0になるまで休符を入れる
                                {
                                    for (int l = 0; l < hakuConst.Length; l++)
                                    {
                                        if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                        {
                                            zurasu -= 192 / hakuConst[l];
                                            outBuff += "^" + hakuConst[l];
                                            hold -= 192 / hakuConst[l];
                                            break;
                                        }
                                    }
                                }
                                i = (192 * r.Bunshi / r.Bunbo);
                            }
                        }

                        else if (k == (GLOBAL.noteNum1Bar[j]))
                        {
                            // No hold and no entries left: one run of 'oN' rests to the bar end
                            // instead of a bare 'o' per step; for example, 60 ticks give o4o16.
                            zurasu = (192 * r.Bunshi / r.Bunbo) - i;
                            while (zurasu > 0)//0になるまで休符を入れる
                            {
                                for (int l = 0; l < hakuConst.Length; l++)
                                {
                                    if (zurasu >= (192 / hakuConst[l]))//このキー(リズム選択用の)で引けるなら
                                    {
                                        zurasu -= 192 / hakuConst[l];
                                        outBuff += "o" + hakuConst[l];
                                        break;
                                    }
                                }
                            }
                            i = (192 * r.Bunshi / r.Bunbo);
                        }
                        else
                        {
                            // Empty grid step before the next entry: a bare rest of the default
                            // length.
                            outBuff += "o";
                        }
                    }
                    // Every bar ends its line with ';', even a bar with no entries.
                    outBuff += ";\r\n";
                }
                // Cleared only by answering No or Cancel to the overwrite prompt.
                int outputFlag = 1;
                string Name;
                // An empty title falls back to the current date and time as text, whose separators
                // are replaced below.
                if (music.Text == "")
                {
                    DateTime dt = DateTime.Now;
                    Name = dt.ToString();
                }
                else
                {
                    Name = music.Text;
                }
                // Characters that Windows does not allow in file names, plus a few others, become
                // '-'; for example, the title A/B:C gives the folder A-B-C.
                Name = Name.Replace(@"\", "-");
                Name = Name.Replace(@":", "-");
                Name = Name.Replace(@"/", "-");
                Name = Name.Replace(@"*", "-");
                Name = Name.Replace(@"?", "-");
                Name = Name.Replace(@"""", "-");
                Name = Name.Replace(@"<", "-");
                Name = Name.Replace(@">", "-");
                Name = Name.Replace(@"|", "-");
                Name = Name.Replace(@"#", "-");
                Name = Name.Replace(@"{", "-");
                Name = Name.Replace(@"}", "-");
                Name = Name.Replace(@"%", "-");
                Name = Name.Replace(@"&", "-");
                Name = Name.Replace(@"~", "-");
                // The path is relative, so data is resolved against the process's current
                // directory. Creating a folder that already exists is not an error.
                System.IO.Directory.CreateDirectory(@"data\" + Name);

                // The chart file is named after GLOBAL.nann, so one title folder can hold several
                // charts. Only the .dat file is checked here; the .info file is replaced along
                // with it.
                if (System.IO.File.Exists(@"data\" + Name + @"\" + GLOBAL.nann + ".dat") == true)
                {
                    String message1 = "以下のファイルが存在します。上書きしますか?\n";
                    message1 += @"\data\" + Name + @"\" + GLOBAL.nann + ".dat";
                    String caption1 = "確認";
                    MessageBoxButton button1 = MessageBoxButton.YesNoCancel;
                    MessageBoxImage icon1 = MessageBoxImage.Warning;
                    // Only Yes leaves outputFlag at 1.
                    MessageBoxResult result1 = MessageBox.Show(message1, caption1, button1, icon1);
                    switch (result1)
                    {
                        case MessageBoxResult.Yes:
                            outputFlag = 1;
                            break;
                        case MessageBoxResult.No:
                            outputFlag = 0;
                            break;
                        case MessageBoxResult.Cancel:
                            outputFlag = 0;
                            break;
                    }
                }
                if (outputFlag == 1)
                {
                    // Both files are written in Shift_JIS. The false argument to StreamWriter
                    // replaces existing files instead of appending to them.
                    Encoding enc = Encoding.GetEncoding("Shift_JIS");
                    StreamWriter sw = new StreamWriter("data\\" + Name + "\\" + GLOBAL.nann + ".dat", false, enc);
                    // The whole chart goes out in one write, followed by a line break.
                    sw.WriteLine(outBuff);
                    sw.Close();

                    // The .info file takes the metadata boxes as they are, one key = value line
                    // per entry.
                    sw = new StreamWriter("data\\" + Name + "\\" + GLOBAL.nann + ".info", false, enc);
                    // The format string already ends in \r\n and WriteLine adds another line
                    // break, so entries are separated by blank lines.
                    sw.WriteLine("music = {0}\r\n", music.Text);
                    sw.WriteLine("musich = {0}\r\n", musich.Text);
                    sw.WriteLine("artist = {0}\r\n", artist.Text);
                    sw.WriteLine("designer = {0}\r\n", designer.Text);
                    sw.WriteLine("comment = {0}\r\n", comment.Text);
                    sw.WriteLine("bpm = {0}\r\n", bpmEx.Text);
                    // Parses the level again and rounds it to hundredths, whereas validation
                    // truncated it: 3.456 becomes 346 here. The parse succeeds because validation
                    // already accepted this text.
                    int tmplv = (int)((double.Parse(Lv.Text) * 100) + 0.5);
                    // D3 pads to at least three digits, so a point can always go before the last
                    // two: 5 becomes 005 and then 0.05.
                    String sLv = tmplv.ToString("D3");
                    sLv = sLv.Insert(sLv.Length - 2, ".");//10.50
                    sw.WriteLine("lv = {0}\r\n", sLv);
                    sw.Close();
                    // Shown only after both files are written.
                    MessageBox.Show("出力が完了しました");

                }
            }
        }

    }
}
