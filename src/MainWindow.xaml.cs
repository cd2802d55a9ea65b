/*
 * Draws and edits a score canvas of bars stacked top to bottom, with all state in shared GLOBAL
 * arrays: each bar's end Y (LinePos[].Pos), its fraction (Bunshi/Bunbo), its fine grid lines
 * (SmallBar), its label, its bar line and the note rectangles. A bar is BarDistance times its
 * fraction tall and starts at the previous bar's Pos, so any change to a length, zoom or grid must
 * shift or rebuild everything below it together. ChangeBar edits one bar's fraction through a
 * dialog. onMouseMove appends eight bars when the pointer passes the last one and snaps the cursor
 * rectangle to the grid. The two combo box handlers rescale for zoom or rebuild the grid for a new
 * subdivision.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;

namespace GuitarationCreator {
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window {

		/// <summary>
		/// Edits the fraction of bar GLOBAL.MouseRNowLine with Window2. It then resizes that bar,
		/// moves every later bar, line and note by the height difference, and rebuilds or trims the
		/// bar's grid lines.
		/// </summary>
		void ChangeBar(object sender, RoutedEventArgs e){
			GLOBAL.MustSave = 1;
			ChangeTitle();
			double num;
			double kake;
			int i = GLOBAL.MouseRNowLine;
			int bef_dif_height;
			int barPos;
			int flag = 1;
			int index;
			// Old end Y of the bar, kept so the note pass at the end can tell the removed span
			// from notes that must move.
			int pos = GLOBAL.LinePos[i].Pos;
			Window2 mywindow = new Window2();
			mywindow.textBox1.Text = GLOBAL.LinePos[i].Bunshi.ToString();
			// Selects the dialog's combo entry for the current denominator; the entries run
			// 1,2,3,4,6,8,12,16,24,32,48,64,96,192, and any other denominator selects the first.
			switch(GLOBAL.LinePos[i].Bunbo){
				case 1:
					index = 0;
					break;
				case 2:
					index = 1;
					break;
				case 3:
					index = 2;
					break;
				case 4:
					index = 3;
					break;
				case 6:
					index = 4;
					break;
				case 8:
					index = 5;
					break;
				case 12:
					index = 6;
					break;
				case 16:
					index = 7;
					break;
				case 24:
					index = 8;
					break;
				case 32:
					index = 9;
					break;
				case 48:
					index = 10;
					break;
				case 64:
					index = 11;
					break;
				case 96:
					index = 12;
					break;
				case 192:
					index = 13;
					break;
				default:
					index = 0;
					break;
			}
			mywindow.comboBox1.SelectedIndex = index;
			// Old fraction, saved before the dialog can change the fields; the height difference
			// is computed from it.
			int i_bun = GLOBAL.LinePos[i].Bunshi;
			int i_par = GLOBAL.LinePos[i].Bunbo;
			mywindow.ShowDialog();
			// Non-numeric input or a value below 1 leaves flag at 0, so after the message the bar
			// stays as it was.
			if (double.TryParse(mywindow.textBox1.Text, out num)){
				if(num < 1){
					MessageBox.Show("1以上の値を入力してください");
					flag = 0;
				}
			}else{
				MessageBox.Show("数値で入力してください");
				flag = 0;
			}
			if(flag == 1){
				// Rounds to the nearest whole number, so 2.6 becomes 3.
				GLOBAL.LinePos[i].Bunshi = (int)(num+0.5);
				// Inverse of the mapping above: combo position back to the denominator.
				switch(mywindow.comboBox1.SelectedIndex){
					case 0:
						kake = 1;
						break;
					case 1:
						kake = 2;
						break;
					case 2:
						kake = 3;
						break;
					case 3:
						kake = 4;
						break;
					case 4:
						kake = 6;
						break;
					case 5:
						kake = 8;
						break;
					case 6:
						kake = 12;
						break;
					case 7:
						kake = 16;
						break;
					case 8:
						kake = 24;
						break;
					case 9:
						kake = 32;
						break;
					case 10:
						kake = 48;
						break;
					case 11:
						kake = 64;
						break;
					case 12:
						kake = 96;
						break;
					case 13:
						kake = 192;
						break;
					default:
						kake = -1;
						break;
				}
				if(kake == -1){
					MessageBox.Show("Error:031");
				}
				GLOBAL.LinePos[i].Bunbo = (int)(kake+0.5);
				// New minus old height. With BarDistance 200, changing 4/4 to 3/4 gives
				// 200*(-1+0.75) = -50, so everything below moves up 50.
				bef_dif_height = (int)(GLOBAL.BarDistance*(-(double)i_bun/i_par + GLOBAL.LinePos[i].Bunshi/(double)GLOBAL.LinePos[i].Bunbo)); //ずらすべき大きさ
				if(canvas2 != null) canvas2.Height += bef_dif_height;
				for(int j=0;j<10;j++){
					if(GLOBAL.tateLine[j] != null) GLOBAL.tateLine[j].Y2 += bef_dif_height;
					if(GLOBAL.tateRect[j] != null) GLOBAL.tateRect[j].Height += bef_dif_height;
				}
				// Bar i's own Pos is its end, so it shifts along with all later bars. Each label
				// is recentred between the previous Pos and its own, minus 40.
				for(int j=i;j<GLOBAL.MaxLineNum;j++){
					GLOBAL.LinePos[j].Pos = GLOBAL.LinePos[j].Pos + bef_dif_height;
					if(GLOBAL.LineLabel[j] != null){
						if(j == 0) Canvas.SetTop(GLOBAL.LineLabel[j],GLOBAL.LinePos[0].Pos/2 - 40);
						else Canvas.SetTop(GLOBAL.LineLabel[j],GLOBAL.LinePos[j-1].Pos + (GLOBAL.LinePos[j].Pos - GLOBAL.LinePos[j-1].Pos)/2 - 40);
					}
					if(GLOBAL.Bar[j] != null){
						GLOBAL.Bar[j].Y1 += bef_dif_height;
						GLOBAL.Bar[j].Y2 += bef_dif_height;
					}
				}
				for(int j=i;j<GLOBAL.MaxLineNum;j++){
					int bef_num = GLOBAL.SmallBarNum[j];
					if(j == i){
						// Shrinking: grid lines at or past the new end are hidden and the count
						// reduced; Y grows with k, so the hidden lines are the tail.
						if(bef_dif_height < 0){
							for(int k=0;k<bef_num;k++){
								if(GLOBAL.SmallBar[j][k].Y1 >= GLOBAL.LinePos[i].Pos) {
									GLOBAL.SmallBar[j][k].Visibility = Visibility.Hidden;
									GLOBAL.SmallBarNum[j]--;
								}
							}
						}else{
							int num2 = GLOBAL.SmallBarNum[j];
							// Growing: the count is recomputed from the fraction, e.g. 5/4 with
							// SmallBarDis 16 gives 20 lines.
							GLOBAL.SmallBarNum[j] = (int)((double)GLOBAL.LinePos[j].Bunshi/GLOBAL.LinePos[j].Bunbo*GLOBAL.SmallBarDis);
							if(GLOBAL.SmallBarNum[j] > 0) {
								for(int k=GLOBAL.SmallBarNum[j];k<num2;k++){
									GLOBAL.SmallBar[j][k].Visibility = Visibility.Hidden;
								}
							}
							if(GLOBAL.SmallBarNum[j] > 0 && GLOBAL.SmallBarNum[j] > GLOBAL.MaxSmallBarNum[j]){
								Array.Resize(ref GLOBAL.SmallBar[j],GLOBAL.SmallBarNum[j]);
							}
							// Only the new tail is touched. Line objects already created (below
							// MaxSmallBarNum) are shown and repositioned, and beyond that DrawLine
							// creates new ones.
							for(int k=num2;k<GLOBAL.SmallBarNum[j];k++){
								if(k < GLOBAL.MaxSmallBarNum[j]){
									GLOBAL.SmallBar[j][k].Visibility = Visibility.Visible;
									if(j == 0){
										barPos = GLOBAL.BarDistance/GLOBAL.SmallBarDis*(k+1);
										GLOBAL.SmallBar[j][k].Y1 = barPos;
										GLOBAL.SmallBar[j][k].Y2 = barPos;
										if((k+1)%(GLOBAL.SmallBarDis/4) == 0){
											GLOBAL.SmallBar[j][k].StrokeThickness = 0.5;
										}else{
											GLOBAL.SmallBar[j][k].StrokeThickness = 0.15;
										}
									}else{
										// Spacing uses integer division: BarDistance 200 with
										// SmallBarDis 16 gives 12 px, not 12.5.
										barPos = GLOBAL.LinePos[j-1].Pos + GLOBAL.BarDistance/GLOBAL.SmallBarDis*(k+1);
										GLOBAL.SmallBar[j][k].Y1 = barPos;
										GLOBAL.SmallBar[j][k].Y2 = barPos;
										if((k+1)%(GLOBAL.SmallBarDis/4) == 0){
											GLOBAL.SmallBar[j][k].StrokeThickness = 0.5;
										}else{
											GLOBAL.SmallBar[j][k].StrokeThickness = 0.15;
										}
									}
								}else{
									if(j == 0){
										barPos = GLOBAL.BarDistance/GLOBAL.SmallBarDis*(k+1);
										if((k+1)%(GLOBAL.SmallBarDis/4) == 0){
											GLOBAL.SmallBar[j][k] = DrawLine(0,barPos,300,barPos,0.5,2);
										}else{
											GLOBAL.SmallBar[j][k] = DrawLine(0,barPos,300,barPos,0.15,2);
										}
									}else{
										barPos = GLOBAL.LinePos[j-1].Pos + GLOBAL.BarDistance/GLOBAL.SmallBarDis*(k+1);
										if((k+1)%(GLOBAL.SmallBarDis/4) == 0){
											GLOBAL.SmallBar[j][k] = DrawLine(0,barPos,300,barPos,0.5,2);
										}else{
											GLOBAL.SmallBar[j][k] = DrawLine(0,barPos,300,barPos,0.15,2);
										}
									}
								}
							}
							// MaxSmallBarNum counts how many Line objects exist for the bar, so
							// later calls reuse them instead of drawing duplicates.
							if(GLOBAL.SmallBarNum[j] > GLOBAL.MaxSmallBarNum[j]) GLOBAL.MaxSmallBarNum[j] = GLOBAL.SmallBarNum[j];
						}
					}else{
						// Bars after i keep their grid and just move by the difference.
						for(int k=0;k<bef_num;k++){
							GLOBAL.SmallBar[j][k].Y1 += bef_dif_height;
							GLOBAL.SmallBar[j][k].Y2 += bef_dif_height;
						}
					}
				}
				for(int j=0;j<GLOBAL.MaxnoteRectIndex;j++){
					if(GLOBAL.note[j].Visibility != Visibility.Collapsed){
						// Top rounded to an int so the comparisons with the int positions are
						// exact.
						int yy = (int)(Canvas.GetTop(GLOBAL.note[j])+0.5);
						// Notes inside the removed span, from the new end up to the old end, are
						// collapsed; notes at or after the old end move with their bars.
						if(yy < pos && yy >= GLOBAL.LinePos[i].Pos) {
							GLOBAL.note[j].Visibility = Visibility.Collapsed;
						}else if(yy >= pos){
							Canvas.SetTop(GLOBAL.note[j],yy + bef_dif_height);
						}
					}
				}
			}
		}

		/// <summary>
		/// Tracks the pointer over canvas2. It grows the score when needed, moves the mousechase
		/// rectangle onto the grid, and in MODE 2 stretches the note being placed.
		/// </summary>
		private void onMouseMove(object sender, MouseEventArgs e) {
			if(GLOBAL.MODE == 0){
				if(e.RightButton == MouseButtonState.Pressed){
					mousechase.Visibility = Visibility.Hidden;
				}else{
					mousechase.Visibility = Visibility.Visible;
				}
			}
			int barPos = 0;
			double height = canvas2.Height;
			Point pos1 = e.GetPosition(canvas2);
			// Growth happens only when the pointer is below the last bar's end, and stops once
			// MaxLineNum reaches 496.
			if(pos1.Y > GLOBAL.LinePos[GLOBAL.MaxLineNum-1].Pos && GLOBAL.MaxLineNum < 496){ //canvas is expanded
				// Room for eight new 4/4 bars, each exactly BarDistance tall.
				canvas2.Height += GLOBAL.BarDistance*8;
				height = canvas2.Height;
				for(int k=0;k<10;k++){
					if(GLOBAL.tateRect[k] != null) GLOBAL.tateRect[k].Height = height;
				}
				for(int k=0; k<9; k++) {
					// Only the first nine tateLine entries are reset, and they stop one
					// BarDistance above the canvas bottom.
					if(GLOBAL.tateLine[k] != null) GLOBAL.tateLine[k].Y2 = height - GLOBAL.BarDistance;
				}
				// New bars default to 4/4, with space for 192 grid lines each.
				for(int k=GLOBAL.MaxLineNum;k<8+GLOBAL.MaxLineNum;k++){ // initialize new LinePos 
					GLOBAL.LinePos[k].Bunshi = 4;
					GLOBAL.LinePos[k].Bunbo = 4;
					GLOBAL.SmallBar[k] = new Line[192];
				}
				for(int k=GLOBAL.MaxLineNum;k<8+GLOBAL.MaxLineNum;k++){
					// Each new bar is BarDistance long, so each Pos is the previous one plus
					// BarDistance.
					GLOBAL.LinePos[k].Pos = GLOBAL.LinePos[k-1].Pos + GLOBAL.BarDistance*GLOBAL.LinePos[k].Bunshi/GLOBAL.LinePos[k].Bunbo;
				}
				int calc = GLOBAL.BarDistance / GLOBAL.SmallBarDis;
				for(int k=GLOBAL.MaxLineNum;k<8+GLOBAL.MaxLineNum;k++){
					// For a 4/4 bar the grid count equals SmallBarDis; MaxSmallBarNum starts equal
					// because every line is created just below.
					GLOBAL.SmallBarNum[k] = (int)((double)GLOBAL.LinePos[k].Bunshi/GLOBAL.LinePos[k].Bunbo*GLOBAL.SmallBarDis);
					GLOBAL.MaxSmallBarNum[k] = GLOBAL.SmallBarNum[k];
					for(int j=0;j<GLOBAL.SmallBarNum[k];j++){
						if(k == 0){
							barPos = calc * (j+1);
							if((j+1) % (GLOBAL.SmallBarDis/4) == 0){
								GLOBAL.SmallBar[k][j] = DrawLine(0,barPos,300,barPos,0.5,2);
							}else{
								GLOBAL.SmallBar[k][j] = DrawLine(0,barPos,300,barPos,0.15,2);
							}
						}else{
							barPos = GLOBAL.LinePos[k-1].Pos + GLOBAL.BarDistance/GLOBAL.SmallBarDis*(j+1);
							if((j+1) % (GLOBAL.SmallBarDis/4) == 0){
								GLOBAL.SmallBar[k][j] = DrawLine(0,barPos,300,barPos,0.5,2);
							}else{
								GLOBAL.SmallBar[k][j] = DrawLine(0,barPos,300,barPos,0.15,2);
							}
						}
					}
				}
				for(int k=GLOBAL.MaxLineNum;k<GLOBAL.MaxLineNum+8;k++){ // draw new LinePos
					string numStr=null;
					// Labels are zero-padded to three digits: bar 7 shows "007" and bar 42 shows
					// "042".
					if(k < 10){
						numStr = "00";
						numStr = numStr.Insert(2,k.ToString());
					}else if(k < 100){
						numStr = "0";
						numStr = numStr.Insert(1,k.ToString());
					}else{
						numStr = k.ToString();
					}
					if(k == 0){
						GLOBAL.LineLabel[k] = DrawText(100,GLOBAL.LinePos[0].Pos/2 - 40,numStr,60,0.05,Brushes.White,1);
					}else{
						GLOBAL.LineLabel[k] = DrawText(100,GLOBAL.LinePos[k-1].Pos + (GLOBAL.LinePos[k].Pos - GLOBAL.LinePos[k-1].Pos)/2 - 40,numStr,60,0.05,Brushes.White,1);
					}
					// The eight bar lines sit one BarDistance apart. The first is at Height -
					// 8·BarDistance and the last at Height - BarDistance.
					GLOBAL.Bar[k] = DrawLine(0,canvas2.Height-GLOBAL.BarDistance*9+GLOBAL.BarDistance*(k-GLOBAL.MaxLineNum+1),300,canvas2.Height-GLOBAL.BarDistance*9+GLOBAL.BarDistance*(k-GLOBAL.MaxLineNum+1),2,2);
					// Fresh note bookkeeping for each new bar.
					GLOBAL.noteInfo[k] = new NOTEINFO[16];
					GLOBAL.noteNum1Bar[k] = 0;
					GLOBAL.NotePosCep[k].cep2 = 64;
					GLOBAL.NotePosCep[k].cep3 = 3;
				}
				// Updated only after the loops, since they all use the old count as the first new
				// index.
				GLOBAL.MaxLineNum += 8;
			}
			CalcNowMouseLine(pos1);
			if(GLOBAL.MODE != 1){
				if(pos1.X >= 0 && pos1.X < 300){
					// X snaps to the 30-px column under the pointer; outside 0–300 the rectangle
					// is parked at (-50,-50), off the canvas.
					Canvas.SetLeft(mousechase,pos1.X - pos1.X%30);
				}else{
					Canvas.SetLeft(mousechase,-50);
					Canvas.SetTop(mousechase,-50);
				}
				if(pos1.Y >= 0 && pos1.Y < height){
					// Y snaps to the grid step measured from the start of the current bar. With a
					// 12-px step in bar 0, Y 130 snaps to 120.
					if(GLOBAL.MouseNowLine == 0){
						Canvas.SetTop(mousechase,pos1.Y - pos1.Y%(GLOBAL.BarDistance/GLOBAL.SmallBarDis));
					}else{
						Canvas.SetTop(mousechase,pos1.Y - (pos1.Y-GLOBAL.LinePos[GLOBAL.MouseNowLine-1].Pos)%(GLOBAL.BarDistance/GLOBAL.SmallBarDis));
					}
				}else{
					Canvas.SetLeft(mousechase,-50);
					Canvas.SetTop(mousechase,-50);
				}
				// Each of the ten columns gets its own fill colour.
				if(pos1.X < 30){
					mousechase.Fill = Brushes.Gray;
				}else if(pos1.X < 60){
					mousechase.Fill = Brushes.Red;
				}else if(pos1.X < 90){
					mousechase.Fill = Brushes.Green;
				}else if(pos1.X < 120){
					mousechase.Fill = Brushes.Blue;
				}else if(pos1.X < 150){
					mousechase.Fill = Brushes.Yellow;
				}else if(pos1.X < 180){
					mousechase.Fill = Brushes.Pink;
				}else if(pos1.X < 210){
					mousechase.Fill = Brushes.Purple;
				}else if(pos1.X < 240){
					mousechase.Fill = Brushes.LightGreen;
				}else if(pos1.X < 270){
					mousechase.Fill = Brushes.LightSalmon;
				}else if(pos1.X < 300){
					mousechase.Fill = Brushes.LightBlue;
				}
				Panel.SetZIndex(mousechase,3);
			}
			if(GLOBAL.MODE == 2){
				// In MODE 2 the target note stretches from its top down to the snapped cursor. If
				// the cursor is at or above its top, it falls back to NoteHeight.
				int distributeTime = (int)(Canvas.GetTop(mousechase) - Canvas.GetTop(GLOBAL.targetRect)+0.5);
				if(distributeTime > 0){
					GLOBAL.targetRect.Height = distributeTime;
				}else{
					GLOBAL.targetRect.Height = GLOBAL.NoteHeight;
				}
			}
		}

		void binding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// The command is enabled only while the music text box is non-empty.
			e.CanExecute = music.Text.Length > 0;
		}
		void binding_Executed(object sender, ExecutedRoutedEventArgs e) {
			
		}

		/// <summary>
		/// Zoom: LineMultiRate becomes the combo position plus one, and every vertical coordinate
		/// is scaled by new/old.
		/// </summary>
		void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			GLOBAL.MustSave = 1;
			ChangeTitle();
			double before = GLOBAL.LineMultiRate;
			GLOBAL.LineMultiRate = comboBox2.SelectedIndex + 1.0;
			// BarDistance is the base distance times the rounded rate; going from position 0 to 2
			// sets rate 3, so a Pos of 200 becomes 600.
			GLOBAL.BarDistance = GLOBAL.BAR_DISTANCE_FUND*(int)(GLOBAL.LineMultiRate+0.5);
			double rate = GLOBAL.LineMultiRate/before;
			if(canvas2 != null) canvas2.Height *= rate;
			for(int i=0;i<10;i++){
				if(GLOBAL.tateLine[i] != null) GLOBAL.tateLine[i].Y2 *= rate;
				if(GLOBAL.tateRect[i] != null) GLOBAL.tateRect[i].Height *= rate;
			}
			for(int i=0;i<GLOBAL.MaxLineNum;i++){
				// Positions are truncated back to int after scaling.
				GLOBAL.LinePos[i].Pos = (int)(GLOBAL.LinePos[i].Pos*rate);
				if(GLOBAL.LineLabel[i] != null){
					if(i == 0) Canvas.SetTop(GLOBAL.LineLabel[i],GLOBAL.LinePos[0].Pos/2 - 40);
					else Canvas.SetTop(GLOBAL.LineLabel[i],GLOBAL.LinePos[i-1].Pos + (GLOBAL.LinePos[i].Pos - GLOBAL.LinePos[i-1].Pos)/2 - 40);
				}
				if(GLOBAL.Bar[i] != null){
					GLOBAL.Bar[i].Y1 *= rate;
					GLOBAL.Bar[i].Y2 *= rate;
				}
				for(int j=0;j<GLOBAL.SmallBarNum[i];j++){
					GLOBAL.SmallBar[i][j].Y1 *= rate;
					GLOBAL.SmallBar[i][j].Y2 *= rate;
				}
			}
			for(int j=0;j<GLOBAL.MaxnoteRectIndex;j++){
				if(GLOBAL.note[j].Visibility != Visibility.Collapsed){
					Canvas.SetTop(GLOBAL.note[j],Canvas.GetTop(GLOBAL.note[j])*rate);
					// Notes still at the default NoteHeight keep it; only stretched notes scale
					// their height.
					if(GLOBAL.note[j].Height != GLOBAL.NoteHeight){
						GLOBAL.note[j].Height *= rate;
					}
				}
			}
		}
		/// <summary>
		/// Sets the grid subdivision per whole bar (positions 0–6 give 4,8,12,16,24,32,48; anything
		/// else 64) and rebuilds every bar's grid lines.
		/// </summary>
		void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			GLOBAL.MustSave = 1;
			ChangeTitle();
			int s = comboBox1.SelectedIndex;
			if(s == 0){
				GLOBAL.SmallBarDis = 4;
			}else if(s == 1){
				GLOBAL.SmallBarDis = 8;
			}else if(s == 2){
				GLOBAL.SmallBarDis = 12;
			}else if(s == 3){
				GLOBAL.SmallBarDis = 16;
			}else if(s == 4){
				GLOBAL.SmallBarDis = 24;
			}else if(s == 5){
				GLOBAL.SmallBarDis = 32;
			}else if(s == 6){
				GLOBAL.SmallBarDis = 48;
			}else{
				GLOBAL.SmallBarDis = 64;
			}
			int barPos;
			for(int i=0;i<GLOBAL.MaxLineNum;i++){
				int bef_num = GLOBAL.SmallBarNum[i];
				// Grid count per bar is fraction × SmallBarDis, so 3/4 with 16 gives 12 lines.
				GLOBAL.SmallBarNum[i] = (int)((double)GLOBAL.LinePos[i].Bunshi/GLOBAL.LinePos[i].Bunbo*GLOBAL.SmallBarDis);
				if(GLOBAL.SmallBarNum[i] >= 0) {
					for(int k=GLOBAL.SmallBarNum[i];k<bef_num;k++){
						GLOBAL.SmallBar[i][k].Visibility = Visibility.Hidden;
					}
				}
				// The array is resized to the new count only when it exceeds the most lines this
				// bar has had.
				if(GLOBAL.SmallBarNum[i] > 0 && GLOBAL.SmallBarNum[i] > GLOBAL.MaxSmallBarNum[i]){
					Array.Resize(ref GLOBAL.SmallBar[i],GLOBAL.SmallBarNum[i]);
				}
				// Every line is repositioned, not just the new ones, because the spacing changed
				// for the whole bar.
				for(int j=0;j<GLOBAL.SmallBarNum[i];j++){
					if(j < GLOBAL.MaxSmallBarNum[i]){
						GLOBAL.SmallBar[i][j].Visibility = Visibility.Visible;
						if(i == 0){
							barPos = GLOBAL.BarDistance/GLOBAL.SmallBarDis*(j+1);
							GLOBAL.SmallBar[i][j].Y1 = barPos;
							GLOBAL.SmallBar[i][j].Y2 = barPos;
							if((j+1)%(GLOBAL.SmallBarDis/4) == 0){
								GLOBAL.SmallBar[i][j].StrokeThickness = 0.5;
							}else{
								GLOBAL.SmallBar[i][j].StrokeThickness = 0.15;
							}
						}else{
							barPos = GLOBAL.LinePos[i-1].Pos + GLOBAL.BarDistance/GLOBAL.SmallBarDis*(j+1);
							GLOBAL.SmallBar[i][j].Y1 = barPos;
							GLOBAL.SmallBar[i][j].Y2 = barPos;
							if((j+1)%(GLOBAL.SmallBarDis/4) == 0){
								GLOBAL.SmallBar[i][j].StrokeThickness = 0.5;
							}else{
								GLOBAL.SmallBar[i][j].StrokeThickness = 0.15;
							}
						}
					}else{
						if(i == 0){
							barPos = GLOBAL.BarDistance/GLOBAL.SmallBarDis*(j+1);
							if((j+1)%(GLOBAL.SmallBarDis/4) == 0){
								GLOBAL.SmallBar[i][j] = DrawLine(0,barPos,300,barPos,0.5,2);
							}else{
								GLOBAL.SmallBar[i][j] = DrawLine(0,barPos,300,barPos,0.15,2);
							}
						}else{
							barPos = GLOBAL.LinePos[i-1].Pos + GLOBAL.BarDistance/GLOBAL.SmallBarDis*(j+1);
							if((j+1)%(GLOBAL.SmallBarDis/4) == 0){
								GLOBAL.SmallBar[i][j] = DrawLine(0,barPos,300,barPos,0.5,2);
							}else{
								GLOBAL.SmallBar[i][j] = DrawLine(0,barPos,300,barPos,0.15,2);
							}
						}
					}
				}
				if(GLOBAL.SmallBarNum[i] > GLOBAL.MaxSmallBarNum[i]) GLOBAL.MaxSmallBarNum[i] = GLOBAL.SmallBarNum[i];
			}
		}
	}
}
