/*
 * Lets the user crop and rotate one of the shared selected images on a modal page, then stores the
 * result back into the shared list. The picture is drawn twice: backImage fills the fitted display
 * area, and foreImage sits inside the clipRealm rectangle, offset by minus that rectangle's origin
 * so the clipped part lines up with the background; four corner circles mark the rectangle. Corner
 * drags, whole-rectangle moves, ratio choices and rotations update CropRect as fractions of the
 * display. Finished corner drags and rotations rebuild a JPEG from the untouched original, using
 * the kept region in CurrentImagePoint, CurrentImageSize and Degree, and then show it.
 * RunningProcessStatus lets one action run at a time, and Destroy releases the pan subscription
 * before the page closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using jalriVan.Data;
using jalriVan.Models;
using Plugin.ImageEdit;
using Plugin.ImageEdit.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalriVan.Views
{
	/// <summary>
	/// ImageCropView View
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageCrop : ContentPage
	{
		/// <summary>
		/// Action-sheet labels; the same constants feed the sheet and the switch that reads its
		/// answer, so each label maps to exactly one ratio pair.
		/// </summary>
		private const string RATIO_ORIGINAL = "オリジナル";
		private const string RATIO_SQUARE = "スクエア";
		private const string RATIO_3_2 = "3:2";
		private const string RATIO_5_3 = "5:3";
		private const string RATIO_4_3 = "4:3";
		private const string RATIO_5_4 = "5:4";
		private const string RATIO_7_5 = "7:5";
		private const string RATIO_16_9 = "16:9";
		
		/// <summary>
		/// Side of each corner circle; a circle's layout origin is put exactly on the crop corner
		/// it stands for, and CropRectUpdate reads that origin as the corner.
		/// </summary>
		private const int CircleSize = 40;
		private const int HeaderHeight = 50;
		private const int FooterHeight = 30;
		/// <summary>
		/// Extra height taken from the usable area by WidthHeightScrennAdjust only when running on
		/// iOS.
		/// </summary>
		private const int iOSVerticalPadding = 80;
		private const int CircleSize_Half = 20;

		/// <summary>
		/// Position in ShareVariableBank.SelectedImages that the finished image is written back to.
		/// </summary>
		private readonly int ImageUrlIndex = 0;
		private readonly PanGestureRecognizer _pan;
		/// <summary>
		/// One recognizer shared by all four circles; while one corner is dragged it is removed
		/// from the other three, and PanEnd puts it back.
		/// </summary>
		private readonly PanGestureRecognizer PanGR_Circle;
		/// <summary>
		/// Source file that every crop and rotation starts from; it is deleted only when Finish
		/// stores a new file in its place.
		/// </summary>
		private readonly string OriginalImagePath;
		/// <summary>
		/// Path the next edited JPEG is written to; ImageUpdate moves it into TempImagePath and
		/// fetches a fresh one.
		/// </summary>
		private string ImageSavePath;
		/// <summary>
		/// File currently shown; starts as the original and is the path kept on Finish when only a
		/// rotation was made.
		/// </summary>
		private string TempImagePath;
		/// <summary>
		/// Crop area as fractions of the displayed image, mapped back to unrotated orientation by
		/// CropRectUpdate and scaled to pixels by EditImageAsync.
		/// </summary>
		private Rectangle CropRect { set; get; }
		/// <summary>
		/// Last pan totals on iOS, where GetRectsPosition turns cumulative totals into per-event
		/// steps; set back to zero after each corner drag.
		/// </summary>
		private Point PrePoint;
		/// <summary>
		/// Zero in both means free-form cropping; every ratio check in this class tests that both
		/// values are positive.
		/// </summary>
		private int HorizontalRatio;//アスペクト比の横方向
		private int VerticalRatio;//アスペクト比の縦方向
		/// <summary>
		/// Set from WidthHeightScrennAdjust whenever a new file is shown; circle positions are
		/// divided by these to get CropRect fractions.
		/// </summary>
		private double ADJUSTED_WIDTH;//画面に合わせてサイズ調整した結果
		private double ADJUSTED_HEIGHT;//画面に合わせてサイズ調整した結果

		/// <summary>
		/// Gate shared by every action; each handler proceeds only from None, or from its own state
		/// for pans, and sets None again when done.
		/// </summary>
		private RunningProcess RunningProcessStatus;
		private readonly CompositeDisposable _disposable = new CompositeDisposable();
		private readonly SelectedImage selectedImage;
		/// <summary>
		/// Pixel size of the original file; Rotate compares CurrentImageSize with it to tell
		/// whether any crop has been made yet.
		/// </summary>
		private readonly Size OriginalImageSize;
		/// <summary>
		/// Top-left of the kept region in original-file pixels, unrotated; each successful
		/// EditImageAsync moves it and Reset returns it to zero.
		/// </summary>
		private Point CurrentImagePoint;
		/// <summary>
		/// Pixel size of the kept region, unrotated; CropRect fractions are scaled by it.
		/// </summary>
		private Size CurrentImageSize;
		/// <summary>
		/// Total rotation applied on top of the kept region; Rotate keeps it at 0, 90, 180 or 270
		/// and Reset sets it to 0.
		/// </summary>
		private float Degree;
		/// <summary>
		/// Margin left on each side when RectSetByRatio centres a ratio-locked rectangle;
		/// GetRectsPosition uses LAYOUT_WIDTH in its full-height correction, and TemporaryClip
		/// zeroes both.
		/// </summary>
		private double LAYOUT_WIDTH;
		private double LAYOUT_HEIGHT;
		/// <summary>
		/// True after the whole rectangle was moved and before the next corner drag ends; Finish
		/// passes it to EditImageAsync as isFinish.
		/// </summary>
		private bool RectPaned;
		/// <summary>
		/// Points at the open page; set at the end of the constructor and cleared on Finish and
		/// Cancel.
		/// </summary>
		public static ImageCrop Instance;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ImageCrop(int ImageIndex)
		{
			InitializeComponent();
			ImageUrlIndex = ImageIndex;

			PrePoint = new Point(0, 0);
			// Keeps foreImage the same size as the background each time the background is laid
			// out.
			backImage.SizeChanged += BackImage_SizeChanged;

			//処理系のフラグ設定
			RunningProcessStatus = RunningProcess.None;
			RectPaned = false;

			// Output path for the first edit; ImageUpdate fetches later ones with a different
			// argument.
			ImageSavePath = AppUtils.GetImagePathLocalArea(true);
			// The page edits the shared entry in place; its ImagePath is read once here and
			// treated as the original.
			selectedImage = ShareVariableBank.SelectedImages[ImageIndex];
			OriginalImagePath = selectedImage.ImagePath;
			TempImagePath = OriginalImagePath;
			backImage.Source = ImageSource.FromFile(TempImagePath);
			foreImage.Source = ImageSource.FromFile(TempImagePath);
			// .Result blocks until the platform service returns the pixel size, which is needed
			// before anything can be laid out.
			var originalSize = DependencyService.Get<IGetImageSizeService>().GetImageSize(TempImagePath).Result;
			var SizeList = WidthHeightScrennAdjust(originalSize.Width, originalSize.Height);
			ADJUSTED_WIDTH = SizeList[0];
			ADJUSTED_HEIGHT = SizeList[1];

			//それぞれの四角を配置
			var fixedRect = new Rectangle(0, 0, ADJUSTED_WIDTH, ADJUSTED_HEIGHT);
			OriginalImageSize = originalSize;
			CurrentImageSize = OriginalImageSize;
			CurrentImagePoint = new Point(0, 0);
			Degree = 0;
			// Places the images, clipRealm and circles over the whole fitted image and computes
			// the first CropRect from the circles.
			LayoutFix(fixedRect);

			//タップイベント
			TGRSetter();

			//下地画像のパン設定
			_pan = new PanGestureRecognizer();
			var TapGesture = new TapGestureRecognizer();
			TapGesture.Tapped += (sender, e) => { };
			// Only clipRealm moves the whole rectangle; its events reach SetPanObservable through
			// PanUpdateAsObservable, so _pan must exist before that call.
			clipRealm.GestureRecognizers.Add(_pan);

			//四隅の丸のパン設定
			PanGR_Circle = new PanGestureRecognizer();
			// The sender tells which corner is being dragged; UpDateRectangle compares it against
			// the four circles.
			PanGR_Circle.PanUpdated += (sender, e) =>
			{
				var targetCircle = sender as Xamarin.Forms.Image;
				UpDateRectangle(targetCircle, e);
			};
			circle_leftup.GestureRecognizers.Add(PanGR_Circle);
			circle_rightup.GestureRecognizers.Add(PanGR_Circle);
			circle_leftdown.GestureRecognizers.Add(PanGR_Circle);
			circle_rightdown.GestureRecognizers.Add(PanGR_Circle);

			SetPanObservable();
			Instance = this;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Clears any state left from an earlier visit so the controls respond again.
			RunningProcessStatus = RunningProcess.None;
		}

		protected override bool OnBackButtonPressed()
		{
			// Hardware back behaves like the cancel label; returning true stops the default
			// navigation, so Cancel alone pops the page.
			Cancel();
			return true;
		}

		/// <summary>
		/// パンジェスチャーによる矩形移動の処理を監視させる
		/// </summary>
		private void SetPanObservable()
		{
			// Interval in milliseconds used to thin Android pan updates.
			int ClipSampling= 150;

			var PanObservable = PanUpdateAsObservable();
			// Started claims the RectPan state unless another action already holds the gate.
			var PanUpdateStarted = PanObservable.Where(x => x.StatusType == GestureStatus.Started);
			var PanUpdateCompleted = PanObservable.Where(x => x.StatusType == GestureStatus.Completed);
			PanUpdateStarted.Subscribe(x =>
			{
				if (RunningProcessStatus != RunningProcess.None && RunningProcessStatus != RunningProcess.RectPan) { return; }
				RunningProcessStatus = RunningProcess.RectPan;
			});
			// Completion marks the rectangle as moved and frees the gate.
			PanUpdateCompleted.Subscribe(x =>
			{
				if (RunningProcessStatus != RunningProcess.RectPan) { return; }
				RectPaned = true;
				RunningProcessStatus = RunningProcess.None;
			});

			// One drag is the run of Running events; TakeWhile ends the sequence at the first
			// other status, and Repeat below subscribes again for the next drag.
			var PanEditing = PanObservable.SkipWhile(x => x.StatusType != GestureStatus.Running).TakeWhile(x => x.StatusType == GestureStatus.Running);
			if (Device.RuntimePlatform == Device.Android)
			{
				// On Android only the latest event per interval passes, and a zero event is put
				// first so the first real sample has a partner in the pairing below.
				PanEditing = PanEditing.Sample(TimeSpan.FromMilliseconds(ClipSampling)).StartWith(new PanUpdatedEventArgs(GestureStatus.Running, 0, 0, 0));
			}
			// Zip with Skip(1) pairs each event with the next, giving previous and current totals;
			// totals 10, 25, 40 give the pairs (10,25) and (25,40).
			var PanSubscription = PanEditing.Zip(PanEditing.Skip(1), (p, n) => new { PreTotal = new Point(p.TotalX, p.TotalY), Total = new Point(n.TotalX, n.TotalY) }).Repeat().Subscribe(tuple =>
			{
				if (RunningProcessStatus != RunningProcess.RectPan) { return; }
				Point delta = new Point(tuple.Total.X - tuple.PreTotal.X, tuple.Total.Y - tuple.PreTotal.Y);
				// On iOS the step is the difference of cumulative totals; on Android the later
				// sample's total is used as the step itself; other platforms do not move.
				switch (Device.RuntimePlatform)
				{
					case Device.iOS:
						delta = new Point(tuple.Total.X - tuple.PreTotal.X, tuple.Total.Y - tuple.PreTotal.Y);
						break;
					case Device.Android:
						delta = new Point(tuple.Total.X, tuple.Total.Y);
						break;
					default:
						delta = default(Point);
						break;
				}

				var rectClip = AbsoluteLayout.GetLayoutBounds(clipRealm);
				var rectImage = AbsoluteLayout.GetLayoutBounds(foreImage);
				// Keeps the rectangle inside the background: with background width 300, clip width
				// 100, X 150 and step 80, X becomes min(200, 230) = 200.
				rectClip.X = Math.Max(0, Math.Min(backImage.Width - rectClip.Width, rectClip.X + delta.X));
				rectClip.Y = Math.Max(0, Math.Min(backImage.Height - rectClip.Height, rectClip.Y + delta.Y));
				rectClip.Width = Math.Min(rectClip.Width, ADJUSTED_WIDTH);
				rectClip.Height = Math.Min(rectClip.Height, ADJUSTED_HEIGHT);
				// foreImage moves the opposite way so the picture inside the clip stays lined up
				// with the background; its X stays between clip width minus background width and
				// 0.
				rectImage.X = Math.Max(rectClip.Width - backImage.Width, Math.Min(0, rectImage.X - delta.X));
				rectImage.Y = Math.Max(rectClip.Height - backImage.Height, Math.Min(0, rectImage.Y - delta.Y));
				rectImage.Width = Math.Min(rectImage.Width, ADJUSTED_WIDTH);
				rectImage.Height = Math.Min(rectImage.Height, ADJUSTED_HEIGHT);

				// Corner circles follow the moved rectangle; Rectangle is a struct, so each copy
				// starts from the top-left corner and is shifted on its own.
				var rectCircle_leftup = new Rectangle(rectClip.X, rectClip.Y, CircleSize, CircleSize);
				var rectCircle_rightup = rectCircle_leftup;
				rectCircle_rightup.X = rectCircle_rightup.X + rectClip.Width;
				var rectCircle_leftdown = rectCircle_leftup;
				rectCircle_leftdown.Y = rectCircle_leftdown.Y + rectClip.Height;
				var rectCircle_rightdown = rectCircle_leftup;
				rectCircle_rightdown.X = rectCircle_rightdown.X + rectClip.Width;
				rectCircle_rightdown.Y = rectCircle_rightdown.Y + rectClip.Height;

				// On Android, Sample emits from a scheduler thread, so all layout changes are
				// posted to the UI thread; CropRectUpdate runs there after them.
				Device.BeginInvokeOnMainThread(() =>
				{
					AbsoluteLayout.SetLayoutBounds(clipRealm, rectClip);
					AbsoluteLayout.SetLayoutBounds(foreImage, rectImage);
					AbsoluteLayout.SetLayoutBounds(circle_leftup, rectCircle_leftup);
					AbsoluteLayout.SetLayoutBounds(circle_rightup, rectCircle_rightup);
					AbsoluteLayout.SetLayoutBounds(circle_leftdown, rectCircle_leftdown);
					AbsoluteLayout.SetLayoutBounds(circle_rightdown, rectCircle_rightdown);
					CropRectUpdate();
				});
			});
			// Only this subscription is held in _disposable, so Destroy stops the per-step
			// rectangle moves.
			_disposable.Add(PanSubscription);
		}

		/// <summary>
		/// タップ可能なオブジェクトのタップを検知する
		/// </summary>
		private void TGRSetter()
		{
			//キャンセルボタン処理
			var tgrCancel = new TapGestureRecognizer();
			tgrCancel.Tapped += (sender, e) =>
			{
				Cancel();
			};
			cancelLabel.GestureRecognizers.Add(tgrCancel);

			//完了ボタン処理
			var tgrFinish = new TapGestureRecognizer();
			// Finish leaves the gate at Regist until the page is popped, so further taps on any
			// control are ignored.
			tgrFinish.Tapped += async (sender, e) =>
			{
				if (RunningProcessStatus != RunningProcess.None) { return; }
				RunningProcessStatus = RunningProcess.Regist;

				// Final crop from the original; RectPaned as isFinish lets width and height be
				// trimmed to fit the kept region after a whole-rectangle move.
				if (await EditImageAsync(RectPaned))
				{
					// Success means ImageSavePath holds the final JPEG; the original file is
					// removed and the shared entry points at the new file for both image and
					// thumbnail.
					File.Delete(OriginalImagePath);
					selectedImage.ImagePath = ImageSavePath;
					selectedImage.ThumbnailPath = ImageSavePath;
					ShareVariableBank.SelectedImages[ImageUrlIndex] = selectedImage;
				}
				else if (Degree % 360 != 0)
				{
					File.Delete(OriginalImagePath);
					selectedImage.ImagePath = TempImagePath;
					selectedImage.ThumbnailPath = TempImagePath;
					ShareVariableBank.SelectedImages[ImageUrlIndex] = selectedImage;
				}
				// Runs on every path, including when neither branch stored anything.
				ImageSelect.IsTabMoved = true;
				Instance = null;
				Destroy();
				await Navigation.PopModalAsync();
			};
			finishLabel.GestureRecognizers.Add(tgrFinish);

			//左回転ボタン処理
			var tgrRotateLeft = new TapGestureRecognizer();
			tgrRotateLeft.Tapped += (sender, e) =>
			{
				if (RunningProcessStatus != RunningProcess.None) { return; }
				RunningProcessStatus = RunningProcess.Rotate;

				// Rotation runs on the UI thread behind a loading dialog; a set ratio is applied
				// again afterwards because ImageUpdate puts the corners back on the full image.
				Device.BeginInvokeOnMainThread(async () =>
				{
					using (UserDialogs.Instance.Loading("画像左回転中..."))
					{
						await Rotate(true);
						if (HorizontalRatio > 0 && VerticalRatio > 0) { RectSetByRatio(); }
						RunningProcessStatus = RunningProcess.None;
					}
				});
			};
			rotateLeftImage.GestureRecognizers.Add(tgrRotateLeft);

			//右回転ボタン処理
			var tgrRotateRight = new TapGestureRecognizer();
			tgrRotateRight.Tapped += (sender, e) =>
			{
				if (RunningProcessStatus != RunningProcess.None) { return; }
				RunningProcessStatus = RunningProcess.Rotate;

				Device.BeginInvokeOnMainThread(async () =>
				{
					using (UserDialogs.Instance.Loading("画像右回転中..."))
					{
						// Same as left rotation with the opposite quarter-turn step.
						await Rotate(false);
						if (HorizontalRatio > 0 && VerticalRatio > 0) { RectSetByRatio(); }
						RunningProcessStatus = RunningProcess.None;
					}
				});
			};
			rotateRightImage.GestureRecognizers.Add(tgrRotateRight);

			//リセットボタン処理
			var tgrReset = new TapGestureRecognizer();
			tgrReset.Tapped += (sender, e) =>
			{
				if (RunningProcessStatus != RunningProcess.None) { return; }
				// Reset returns to the original file: kept region, angle and ratio are cleared,
				// and the fitted size is recomputed from the original's pixels.
				RunningProcessStatus = RunningProcess.Reset;

				Device.BeginInvokeOnMainThread(() =>
				{
					TempImagePath = OriginalImagePath;
					// .Result blocks on the size lookup inside the UI-thread callback.
					var originalsize = DependencyService.Get<IGetImageSizeService>().GetImageSize(TempImagePath).Result;
					CurrentImageSize = originalsize;
					CurrentImagePoint = new Point(0, 0);
					Degree = 0;
					var SizeList = WidthHeightScrennAdjust(originalsize.Width, originalsize.Height);
					ADJUSTED_WIDTH = SizeList[0];
					ADJUSTED_HEIGHT = SizeList[1];

					//各四角を下地画像の四隅に置く
					var fixedRect = new Rectangle(0, 0, ADJUSTED_WIDTH, ADJUSTED_HEIGHT);
					LayoutFix(fixedRect);

					HorizontalRatio = 0;
					VerticalRatio = 0;

					backImage.Source = ImageSource.FromFile(TempImagePath);
					foreImage.Source = ImageSource.FromFile(TempImagePath);
				});
				RunningProcessStatus = RunningProcess.None;
			};
			editBackImage.GestureRecognizers.Add(tgrReset);

			//サイズ比ボタン処理
			var tgrSetRatio = new TapGestureRecognizer();
			tgrSetRatio.Tapped += async (sender, e) =>
			{
				if (RunningProcessStatus != RunningProcess.None) { return; }
				// Only the ratio pair changes in the switch; RectSetByRatio then centres the
				// largest rectangle of that ratio. A dismissed sheet returns null and leaves
				// everything as it was.
				RunningProcessStatus = RunningProcess.Ratio;
				string[] ActionItems = { RATIO_ORIGINAL, RATIO_SQUARE, RATIO_3_2, RATIO_5_3, RATIO_4_3, RATIO_5_4, RATIO_7_5, RATIO_16_9 };
				var answer = await DisplayActionSheet("アスペクト比を選択", null, null, ActionItems);
				if (answer != null)
				{
					switch (answer)
					{
						case RATIO_ORIGINAL:
							HorizontalRatio = 0;
							VerticalRatio = 0;
							// The unlocked choice stretches the rectangle back over the whole
							// background.
							LayoutFix(AbsoluteLayout.GetLayoutBounds(backImage));
							break;
						case RATIO_SQUARE:
							HorizontalRatio = 1;
							VerticalRatio = 1;
							break;
						case RATIO_3_2:
							HorizontalRatio = 3;
							VerticalRatio = 2;
							break;
						case RATIO_5_3:
							HorizontalRatio = 5;
							VerticalRatio = 3;
							break;
						case RATIO_4_3:
							HorizontalRatio = 4;
							VerticalRatio = 3;
							break;
						case RATIO_5_4:
							HorizontalRatio = 5;
							VerticalRatio = 4;
							break;
						case RATIO_7_5:
							HorizontalRatio = 7;
							VerticalRatio = 5;
							break;
						case RATIO_16_9:
							HorizontalRatio = 16;
							VerticalRatio = 9;
							break;
					}
					if(HorizontalRatio>0 && VerticalRatio > 0) { RectSetByRatio(); }
				}
				RunningProcessStatus = RunningProcess.None;
			};
			setRatioImage.GestureRecognizers.Add(tgrSetRatio);
		}

		/// <summary>
		/// アスペクト比に沿うように矩形のサイズ調整する
		/// </summary>
		private void RectSetByRatio()
		{
			//1:VerticalRatio / HorizontalRatio
			var VertRatio = VerticalRatio / (double)HorizontalRatio;
			// Both the ratio and its inverse are needed: one turns a width into a height, the
			// other a height into a width.
			var HorzRatio = HorizontalRatio / (double)VerticalRatio;
			Rectangle CircleRect,ImageRect;

			// If a full-width rectangle of this ratio would be taller than the background, height
			// limits it and it is centred horizontally: a 300x200 background at 1:1 gives 300 >
			// 200, so space 200, margin 50, rectangle (50,0,200,200).
			if (foreImage.Width * VertRatio > backImage.Height)
			{
				//画像の高さ基準
				var space = backImage.Height * HorzRatio;
				var order = (backImage.Width - space)/2;
				LAYOUT_WIDTH = order;
				LAYOUT_HEIGHT = 0;
				CircleRect = new Rectangle((backImage.Width - space) / 2, 0, space, backImage.Height);
				// foreImage is shifted by minus the rectangle origin so its visible part lines up
				// with the background.
				ImageRect = new Rectangle(-CircleRect.X, -CircleRect.Y, backImage.Width, backImage.Height);
				LayoutFix_RatioSet(CircleRect, ImageRect, order, false);
			}
			else
			{
				// Otherwise width limits it: at 16:9 on 300x200 the height is 300 × 0.5625 =
				// 168.75, the margin 15.625, the rectangle (0,15.625,300,168.75).
				var space = backImage.Width * VertRatio;
				var order = (backImage.Height - space) / 2;
				LAYOUT_WIDTH = 0;
				LAYOUT_HEIGHT = order;
				CircleRect = new Rectangle(0, order, backImage.Width, space);
				ImageRect = new Rectangle(-CircleRect.X, -CircleRect.Y, backImage.Width, backImage.Height);
				AbsoluteLayout.SetLayoutBounds(clipRealm, CircleRect);
				LayoutFix_RatioSet(CircleRect, ImageRect, order, true);
			}
		}

		/// <summary>
		/// キャンセルボタンの処理
		/// </summary>
		private void Cancel()
		{
			// Ignored while another action holds the gate; otherwise the pending save file is
			// deleted, the pan subscription released and the page popped without waiting.
			if (RunningProcessStatus != RunningProcess.None) { return; }
			RunningProcessStatus = RunningProcess.Cancel;

			if (File.Exists(ImageSavePath))
			{
				File.Delete(ImageSavePath);
			}
			Instance = null;
			Destroy();
			Navigation.PopModalAsync();
		}

		/// <summary>
		/// 画面の寸法に、取得した画像サイズを合わせる
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		private List<double> WidthHeightScrennAdjust(double width, double height)
		{
			// Usable area is the screen less 120 in height, less iOSVerticalPadding more on iOS,
			// and less 40 in width.
			var windowsHeight = (ShareVariableBank.ScreenHeight - 120);
			if (Device.RuntimePlatform == Device.iOS)
			{
				windowsHeight -= iOSVerticalPadding;
			}
			var windowWidth = ShareVariableBank.ScreenWidth - 40;

			double coefficient, before_height, before_width;

			// Landscape images are fitted to width first and others to height; if the other side
			// then overflows, both sides are scaled down again. With a 360x680 area, 4000x3000
			// gives rate 0.09 and 360x270, which fits; 1000x1000 gives 680x680, too wide, so
			// 360x360.
			if (width > height)
			{
				var rate = windowWidth / width;
				before_width = width * rate;
				before_height = height * rate;
				coefficient = rate;
				if (before_height > windowsHeight)
				{
					rate = windowsHeight / before_height;
					before_height *= rate;
					before_width *= rate;
					coefficient = before_height / height;
				}
			}
			else
			{
				var rate = windowsHeight / height;
				before_height = height * rate;
				before_width = width * rate;
				coefficient = rate;
				if (before_width > windowWidth)
				{
					rate = windowWidth / before_width;
					before_width *= rate;
					before_height *= rate;
					coefficient = before_width / width;
				}
			}
			// Returns width, height and the scale from image pixels to display; the callers here
			// use only the first two.
			return new List<double> { before_width, before_height, coefficient };
		}

		/// <summary>
		/// 画像の回転を実行する
		/// </summary>
		/// <param name="IsToLeft">左回転か否か</param>
		/// <returns></returns>
		private async Task Rotate(bool IsToLeft)
		{
			// The earlier angle is kept so the catch can undo the step; 0 − 90 gives −90, which
			// the next lines turn into 270.
			var previousDegree = Degree;
			if (IsToLeft) { Degree -= 90; }
			else { Degree += 90; }
			if (Degree < 0) { Degree += 360; }
			Degree %= 360;

			try
			{
				// Always starts from the untouched original and replays the kept crop, so the
				// absolute angle is applied once to the original pixels rather than to an earlier
				// output.
				var stream = new FileStream(OriginalImagePath, FileMode.Open, FileAccess.Read);
				var bytes = AppUtils.GetByteArrayFromStream(stream);
				stream.Close();
				IEditableImage cropImage = await CrossImageEdit.Current.CreateImageAsync(bytes);

				byte[] editedByte;
				// No crop has been made while the region still starts at 0,0 with the original
				// size; then the whole image is rotated.
				if (CurrentImagePoint.X == 0 && CurrentImagePoint.Y == 0 && CurrentImageSize.Width == OriginalImageSize.Width && CurrentImageSize.Height == OriginalImageSize.Height)
				{
					if (Degree % 360 != 0)
					{
						editedByte = cropImage.Rotate(Degree).ToJpeg();
					}
					else
					{
						editedByte = cropImage.ToJpeg();
					}
				}
				else
				{
					if (Degree % 360 != 0)
					{
						// The kept region is cut in unrotated coordinates first, then rotated.
						editedByte = cropImage.Crop((int)CurrentImagePoint.X, (int)CurrentImagePoint.Y, (int)CurrentImageSize.Width, (int)CurrentImageSize.Height).Rotate(Degree).ToJpeg();
					}
					else
					{
						editedByte = cropImage.Crop((int)CurrentImagePoint.X, (int)CurrentImagePoint.Y, (int)CurrentImageSize.Width, (int)CurrentImageSize.Height).ToJpeg();
					}
				}
				// FileMode.Create overwrites any earlier file at the save path.
				using (var fs = new FileStream(ImageSavePath, FileMode.Create, FileAccess.Write))
				{
					fs.Write(editedByte, 0, editedByte.Length);
				}

			}
			catch (Exception)
			{
				// Nothing new was written, so the shown image and its angle stay as they were.
				Degree = previousDegree;
				return;
			}
			// Only after a successful write does the new file become the shown one.
			ImageUpdate();

		}

		/// <summary>
		/// Handles drags of the four corner circles as an async void handler: Started claims the
		/// Crop state, Running reshapes the rectangle, and Completed or Canceled commit the crop
		/// through PanEnd.
		/// </summary>
		private async void UpDateRectangle(Xamarin.Forms.Image circle, PanUpdatedEventArgs e)
		{
			// Smallest width and height, in display units, the clip rectangle is given.
			var order = 2; 
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					if (RunningProcessStatus != RunningProcess.None && RunningProcessStatus != RunningProcess.Crop) { return; }
					RunningProcessStatus = RunningProcess.Crop;
					break;
				case GestureStatus.Running:
					if (RunningProcessStatus != RunningProcess.Crop) { return; }
					Rectangle rectClip;//最上位の矩形
					if (circle == circle_leftup)
					{
						// Detaching the shared recognizer from the other corners keeps them from
						// reacting during this drag; PanEnd attaches it again.
						circle_rightup.GestureRecognizers.Remove(PanGR_Circle);
						circle_leftdown.GestureRecognizers.Remove(PanGR_Circle);
						circle_rightdown.GestureRecognizers.Remove(PanGR_Circle);

						// The list holds the dragged corner, then its same-row neighbour, then its
						// same-column neighbour; the flags tell which side the dragged corner is
						// on.
						var rects = GetRectsPosition(circle_leftup, circle_rightup, circle_leftdown, e,true,true);
						Rectangle rectCircle_leftup = rects[0];
						Rectangle rectCircle_rightup = rects[1];
						Rectangle rectCircle_leftdown = rects[2];

						// The rectangle spans from the top-left corner to its right and bottom
						// neighbours, and foreImage is offset by minus its origin.
						rectClip = new Rectangle(rectCircle_leftup.X, rectCircle_leftup.Y, rectCircle_rightup.X - rectCircle_leftup.X, rectCircle_leftdown.Y - rectCircle_leftup.Y);
						if(rectClip.Width < order) { rectClip.Width = order; }
						if (rectClip.Height < order) { rectClip.Height = order; }
						var rectImage = AbsoluteLayout.GetLayoutBounds(foreImage);
						rectImage.X = rectClip.X * -1;
						rectImage.Y = rectClip.Y * -1;

						AbsoluteLayout.SetLayoutBounds(circle_leftup, rectCircle_leftup);
						AbsoluteLayout.SetLayoutBounds(circle_rightup, rectCircle_rightup);
						AbsoluteLayout.SetLayoutBounds(circle_leftdown, rectCircle_leftdown);
						AbsoluteLayout.SetLayoutBounds(clipRealm, rectClip);
						AbsoluteLayout.SetLayoutBounds(foreImage, rectImage);
					}
					else if (circle == circle_rightup)
					{
						circle_leftup.GestureRecognizers.Remove(PanGR_Circle);
						circle_leftdown.GestureRecognizers.Remove(PanGR_Circle);
						circle_rightdown.GestureRecognizers.Remove(PanGR_Circle);

						var rects = GetRectsPosition(circle_rightup, circle_leftup, circle_rightdown, e, false, true);
						Rectangle rectCircle_rightup = rects[0];
						Rectangle rectCircle_leftup = rects[1];
						Rectangle rectCircle_rightdown = rects[2];

						// Math.Abs keeps the size positive because the span is measured from a
						// corner that is not the dragged one.
						rectClip = new Rectangle(rectCircle_leftup.X, rectCircle_leftup.Y, Math.Abs(rectCircle_rightup.X - rectCircle_leftup.X), Math.Abs(rectCircle_rightdown.Y - rectCircle_leftup.Y));
						AbsoluteLayout.SetLayoutBounds(clipRealm, rectClip);
						if (rectClip.Width < order) { rectClip.Width = order; }
						if (rectClip.Height < order) { rectClip.Height = order; }
						var rectImage = AbsoluteLayout.GetLayoutBounds(foreImage);
						rectImage.X = rectClip.X * -1;
						rectImage.Y = rectClip.Y * -1;

						AbsoluteLayout.SetLayoutBounds(foreImage, rectImage);
						AbsoluteLayout.SetLayoutBounds(circle_rightup, rectCircle_rightup);
						AbsoluteLayout.SetLayoutBounds(circle_leftup, rectCircle_leftup);
						AbsoluteLayout.SetLayoutBounds(circle_rightdown, rectCircle_rightdown);

					}
					else if (circle == circle_leftdown)
					{
						circle_leftup.GestureRecognizers.Remove(PanGR_Circle);
						circle_rightup.GestureRecognizers.Remove(PanGR_Circle);
						circle_rightdown.GestureRecognizers.Remove(PanGR_Circle);

						var rects = GetRectsPosition(circle_leftdown, circle_rightdown, circle_leftup, e,true,false);
						Rectangle rectCircle_leftdown = rects[0];
						Rectangle rectCircle_rightdown = rects[1];
						Rectangle rectCircle_leftup = rects[2];

						rectClip = new Rectangle(rectCircle_leftup.X, rectCircle_leftup.Y, Math.Abs(rectCircle_leftdown.X - rectCircle_rightdown.X), Math.Abs(rectCircle_leftdown.Y - rectCircle_leftup.Y));
						if (rectClip.Width < order) { rectClip.Width = order; }
						if (rectClip.Height < order) { rectClip.Height = order; }
						var rectImage = AbsoluteLayout.GetLayoutBounds(foreImage);
						rectImage.X = rectClip.X * -1;
						rectImage.Y = rectClip.Y * -1;

						AbsoluteLayout.SetLayoutBounds(circle_leftdown, rectCircle_leftdown);
						AbsoluteLayout.SetLayoutBounds(circle_rightdown, rectCircle_rightdown);
						AbsoluteLayout.SetLayoutBounds(circle_leftup, rectCircle_leftup);
						AbsoluteLayout.SetLayoutBounds(clipRealm, rectClip);
						AbsoluteLayout.SetLayoutBounds(foreImage, rectImage);
					}
					else if (circle == circle_rightdown)
					{
						circle_leftup.GestureRecognizers.Remove(PanGR_Circle);
						circle_rightup.GestureRecognizers.Remove(PanGR_Circle);
						circle_leftdown.GestureRecognizers.Remove(PanGR_Circle);

						var rects = GetRectsPosition(circle_rightdown, circle_leftdown, circle_rightup, e,false,false);
						Rectangle rectCircle_rightdown = rects[0];
						Rectangle rectCircle_leftdown = rects[1];
						Rectangle rectCircle_rightup = rects[2];

						// The origin takes X from the bottom-left and Y from the top-right circle,
						// since the top-left circle is not moved by this drag.
						rectClip = new Rectangle(rectCircle_leftdown.X, rectCircle_rightup.Y, Math.Abs(rectCircle_rightdown.X - rectCircle_leftdown.X), Math.Abs(rectCircle_rightdown.Y - rectCircle_rightup.Y));
						if (rectClip.Width < order) { rectClip.Width = order; }
						if (rectClip.Height < order) { rectClip.Height = order; }
						var rectImage = AbsoluteLayout.GetLayoutBounds(foreImage);
						rectImage.X = rectClip.X * -1;
						rectImage.Y = rectClip.Y * -1;

						AbsoluteLayout.SetLayoutBounds(circle_rightdown, rectCircle_rightdown);
						AbsoluteLayout.SetLayoutBounds(circle_leftdown, rectCircle_leftdown);
						AbsoluteLayout.SetLayoutBounds(circle_rightup, rectCircle_rightup);
						AbsoluteLayout.SetLayoutBounds(clipRealm, rectClip);
						AbsoluteLayout.SetLayoutBounds(foreImage, rectImage);
					}
					break;
				// Completed and Canceled both commit the crop, and the gate is freed only after
				// PanEnd finishes writing.
				case GestureStatus.Completed:
					if (RunningProcessStatus != RunningProcess.Crop) { return; }
					await PanEnd();
					RunningProcessStatus = RunningProcess.None;
					break;
				case GestureStatus.Canceled:
					if (RunningProcessStatus != RunningProcess.Crop) { return; }
					await PanEnd();
					RunningProcessStatus = RunningProcess.None;
					break;
			}

		}

		/// <summary>
		/// パン終了時の処理
		/// </summary>
		private async Task PanEnd()
		{
			// CropRect must come from the final corners before TemporaryClip crops with it.
			CropRectUpdate();
			PrePoint = new Point(0, 0);
			await TemporaryClip();
			// Attaches the shared recognizer again to any corner it was removed from, without
			// adding it twice.
			if (!circle_leftup.GestureRecognizers.Contains(PanGR_Circle))
			{
				circle_leftup.GestureRecognizers.Add(PanGR_Circle);
			}
			if (!circle_rightup.GestureRecognizers.Contains(PanGR_Circle))
			{
				circle_rightup.GestureRecognizers.Add(PanGR_Circle);
			}
			if (!circle_leftdown.GestureRecognizers.Contains(PanGR_Circle))
			{
				circle_leftdown.GestureRecognizers.Add(PanGR_Circle);
			}
			if (!circle_rightdown.GestureRecognizers.Contains(PanGR_Circle))
			{
				circle_rightdown.GestureRecognizers.Add(PanGR_Circle);
			}
			// A finished corner drag clears the whole-rectangle flag, so Finish then uses the
			// looser size checks.
			RectPaned = false;
		}

		/// <summary>
		/// ドラッグ終了ごとに、仮切り取り保存用の処理
		/// </summary>
		/// <returns></returns>
		private async Task TemporaryClip()
		{
			// Crops the original into a new file after each corner drag; on success the result is
			// shown full-size with the corners reset, on failure the corners go back over the
			// whole current image.
			var isSuccess = await EditImageAsync(false);
			var fixedRect = new Rectangle(0, 0, ADJUSTED_WIDTH, ADJUSTED_HEIGHT);
			if (isSuccess)
			{
				ImageUpdate();
				if (HorizontalRatio > 0 && VerticalRatio > 0)
				{
					// The centring margins no longer match once the image has been replaced.
					LAYOUT_HEIGHT = 0;
					LAYOUT_WIDTH = 0;
				}
			}
			else
			{
				LayoutFix(fixedRect);
			}
		}

		/// <summary>
		/// 画像の切り取りを実行する
		/// </summary>
		/// <param name="isFinish">最終切り取りか否か</param>
		/// <returns>実行成否</returns>
		private async Task<bool> EditImageAsync(bool isFinish)
		{

			// CropRect fractions are scaled by the kept region and offset by its origin to give
			// original-file pixels: region (0,0) 4000x3000 and CropRect (0.25,0.1,0.5,0.5) give x
			// 1000, y 300, w 2000, h 1500.
			var stream = new FileStream(OriginalImagePath, FileMode.Open, FileAccess.Read);
			var cropX = (int)(CurrentImagePoint.X + CropRect.X * CurrentImageSize.Width);
			// Negative fractions are clamped so the crop never starts left of or above the kept
			// region.
			if (cropX < CurrentImagePoint.X) { cropX = (int)CurrentImagePoint.X; }
			var cropY = (int)(CurrentImagePoint.Y + CropRect.Y * CurrentImageSize.Height);
			if (cropY < CurrentImagePoint.Y) { cropY = (int)CurrentImagePoint.Y; }
			var cropW = (int)Math.Ceiling(CropRect.Width * CurrentImageSize.Width);
			// Width falls back to the rest of the region from cropX when it is zero or less, wider
			// than the region, or, with isFinish, would reach past the region's right edge; height
			// follows the same rule.
			if ((cropW > CurrentImageSize.Width || (isFinish && cropW + cropX - CurrentImagePoint.X > CurrentImageSize.Width)) || cropW <= 0)
			{
				cropW = (int)(CurrentImageSize.Width - (cropX - CurrentImagePoint.X));
			}
			var cropH = (int)Math.Ceiling(CropRect.Height * CurrentImageSize.Height);
			if ((cropH > CurrentImageSize.Height || (isFinish && cropH + cropY - CurrentImagePoint.Y > CurrentImageSize.Height)) || cropH <= 0)
			{
				cropH = (int)(CurrentImageSize.Height - (cropY - CurrentImagePoint.Y));
			}

			try
			{
				var bytes = AppUtils.GetByteArrayFromStream(stream);
				stream.Close();
				IEditableImage cropImage = await CrossImageEdit.Current.CreateImageAsync(bytes);
				byte[] editedBytes;
				// The crop is in unrotated coordinates and the rotation comes after it, so the
				// written JPEG matches what was shown.
				if (Degree % 360 != 0)
				{
					editedBytes = cropImage.Crop(cropX, cropY, cropW, cropH).Rotate(Degree).ToJpeg();
				}
				else
				{
					editedBytes = cropImage.Crop(cropX, cropY, cropW, cropH).ToJpeg();
				}

				using (var file = new FileStream(ImageSavePath, FileMode.Create, FileAccess.Write))
				{
					file.Write(editedBytes, 0, editedBytes.Length);
				}

			}
			catch (Exception)
			{
				// Any failure in reading, editing or writing returns false and leaves the kept
				// region unchanged.
				return false;
			}
			// The kept region becomes the crop just written, so the next CropRect is relative to
			// it.
			CurrentImagePoint.X += cropX - CurrentImagePoint.X;
			CurrentImagePoint.Y += cropY - CurrentImagePoint.Y;
			CurrentImageSize.Width = cropW;
			CurrentImageSize.Height = cropH;

			return true;
		}

		/// <summary>
		/// 四隅の丸の位置から、回転角度に応じた切り取り範囲の比率を更新する
		/// </summary>
		private void CropRectUpdate()
		{
			// Reads the circles' rendered X and Y, not their layout bounds, and divides by the
			// fitted size. Each case maps the rotated display back to the unrotated image: at 90
			// the axes swap and Y comes from the distance to the right edge. With a 270x360
			// display, corners (30,60) and (200,300) give X ≈ 0.17, Y ≈ 0.26, W ≈ 0.67, H ≈ 0.63.
			var rectClipRegion = new Rectangle();
			switch (Degree % 360)
			{
				case 0:
					rectClipRegion = new Rectangle
					{
						X = Math.Max(0, circle_leftup.X / ADJUSTED_WIDTH),
						Y = Math.Max(0, circle_leftup.Y / ADJUSTED_HEIGHT),
						Width = (circle_rightdown.X - circle_leftup.X) / ADJUSTED_WIDTH,
						Height = (circle_rightdown.Y - circle_leftup.Y) / ADJUSTED_HEIGHT
					};
					break;
				case 90:
					rectClipRegion = new Rectangle
					{
						X = Math.Max(0, circle_leftup.Y / ADJUSTED_HEIGHT),
						Y = (ADJUSTED_WIDTH - circle_rightdown.X) / ADJUSTED_WIDTH,
						Width = (circle_rightdown.Y - circle_leftup.Y) / ADJUSTED_HEIGHT,
						Height = Math.Max(0, (circle_rightdown.X - circle_leftup.X) / ADJUSTED_WIDTH)
					};
					break;
				case 180:
					rectClipRegion = new Rectangle
					{
						X = (ADJUSTED_WIDTH - circle_rightdown.X) / ADJUSTED_WIDTH,
						Y = (ADJUSTED_HEIGHT - circle_rightdown.Y) / ADJUSTED_HEIGHT,
						Width = (circle_rightdown.X - circle_leftup.X) / ADJUSTED_WIDTH,
						Height = (circle_rightdown.Y - circle_leftup.Y) / ADJUSTED_HEIGHT
					};
					break;
				case 270:
					rectClipRegion = new Rectangle
					{
						X = (ADJUSTED_HEIGHT - circle_rightdown.Y) / ADJUSTED_HEIGHT,
						Y = Math.Max(0, circle_leftup.X / ADJUSTED_WIDTH),
						Width = (circle_rightdown.Y - circle_leftup.Y) / ADJUSTED_HEIGHT,
						Height = (circle_rightdown.X - circle_leftup.X) / ADJUSTED_WIDTH
					};
					break;
				// Degree only ever holds 0, 90, 180 or 270, so this branch is not reached by the
				// code shown.
				default:
					break;
			}
			CropRect = rectClipRegion;
		}

		/// <summary>
		/// Moves the dragged corner by the gesture and returns it with its two neighbours adjusted
		/// so the rectangle stays axis-aligned.
		/// </summary>
		private List<Rectangle> GetRectsPosition(Xamarin.Forms.Image targetCircle, Xamarin.Forms.Image NearCircle_Horizontal, Xamarin.Forms.Image NearCircle_Vertical, PanUpdatedEventArgs e, bool IsLeft,bool IsUp)
		{
			// Non-iOS totals are used as the step directly; on iOS the step is the change since
			// the last event, tracked in PrePoint.
			Point delta = new Point(e.TotalX, e.TotalY);
			if (Device.RuntimePlatform.Equals(Device.iOS)) {
				delta = new Point(e.TotalX - PrePoint.X, e.TotalY - PrePoint.Y);
				PrePoint = new Point(e.TotalX, e.TotalY);
			}
			var deltaX = delta.X;
			var deltaY = delta.Y;
			var rectCircle = AbsoluteLayout.GetLayoutBounds(targetCircle);
			var rectCircle_Near_Width = AbsoluteLayout.GetLayoutBounds(NearCircle_Horizontal);
			var rectCircle_Near_Height = AbsoluteLayout.GetLayoutBounds(NearCircle_Vertical);

			// Free-form: each coordinate is clamped between the image edge and one unit short of
			// the neighbour, so corners never cross; a left corner at 50 with its neighbour at 200
			// and step −80 gives max(0, min(−30, 199)) = 0.
			if(HorizontalRatio==0 || VerticalRatio == 0)
			{
				if (IsLeft)
				{
					rectCircle.X = Math.Max(0, Math.Min(rectCircle.X + deltaX, rectCircle_Near_Width.X - 1));
				}
				else
				{
					rectCircle.X = Math.Max(rectCircle_Near_Width.X + 1, Math.Min(rectCircle.X + deltaX, backImage.Width));
				}
				if (IsUp)
				{
					rectCircle.Y = Math.Max(0, Math.Min(rectCircle.Y + deltaY, rectCircle_Near_Height.Y - 1));
				}
				else
				{
					rectCircle.Y = Math.Max(rectCircle_Near_Height.Y + 1, Math.Min(rectCircle.Y + deltaY, backImage.Height));
				}
			}

			//アスペクト比指定がある場合
			if (HorizontalRatio > 0 && VerticalRatio > 0)
			{
				var VertRatio = VerticalRatio / (double)HorizontalRatio;
				var HorzRatio = HorizontalRatio / (double)VerticalRatio;

				if (IsLeft)
				{
					rectCircle.X = Math.Max(0, Math.Min(rectCircle.X + deltaX, rectCircle_Near_Width.X - 1));
				}
				else
				{
					rectCircle.X = Math.Max(rectCircle_Near_Width.X + 1, Math.Min(rectCircle.X + deltaX, foreImage.Width));
				}
				var deltaHeight = Math.Abs(rectCircle_Near_Width.X - rectCircle.X) * VertRatio;
				if (IsUp)
				{
					rectCircle.Y = Math.Max(0, Math.Min(rectCircle_Near_Height.Y - deltaHeight, rectCircle_Near_Height.Y - 1));
				}
				else
				{
					rectCircle.Y = Math.Max(rectCircle_Near_Height.Y + 1, Math.Min(deltaHeight + rectCircle_Near_Height.Y, foreImage.Height));
				}

				// When the height reaches exactly the full foreImage height, X is recomputed: on
				// the right from that height times H/V, on the left from the stored centring
				// margin.
				if (Math.Abs(rectCircle.Y - rectCircle_Near_Height.Y) == foreImage.Height)
				{
					//高さ基準では、矩形の動きがおかしくなるため補正
					if (IsLeft)
					{
						rectCircle.X = LAYOUT_WIDTH + ((LAYOUT_WIDTH) - (foreImage.Width - rectCircle_Near_Width.X));
					}
					else
					{
						rectCircle.X = Math.Abs(rectCircle.Y - rectCircle_Near_Height.Y) * HorzRatio + rectCircle_Near_Width.X;
					}
				}
			}

			// The same-row neighbour takes the new Y and the same-column neighbour the new X.
			rectCircle_Near_Width.Y = rectCircle.Y;
			rectCircle_Near_Height.X = rectCircle.X;

			return new List<Rectangle> { rectCircle, rectCircle_Near_Width, rectCircle_Near_Height };
		}

		/// <summary>
		/// パンジェスチャーのイベント変換
		/// </summary>
		/// <returns></returns>
		private IObservable<PanUpdatedEventArgs> PanUpdateAsObservable()
		{
			// Wraps _pan.PanUpdated; each subscription attaches its own handler and removes it
			// when disposed, so every subscription in SetPanObservable gets the same events.
			return Observable.FromEvent<EventHandler<PanUpdatedEventArgs>, PanUpdatedEventArgs>(
					handler => (sender, e) => handler(e),
					h => _pan.PanUpdated += h,
					h => _pan.PanUpdated -= h);
		}

		private void BackImage_SizeChanged(object sender, EventArgs e)
		{
			// Skips layout passes where the background has no size yet.
			if (backImage.Width <= double.Epsilon || backImage.Height <= double.Epsilon)
			{
				return;
			}
			AbsoluteLayout.SetLayoutBounds(foreImage, new Rectangle(0, 0, backImage.Width, backImage.Height));
		}

		/// <summary>
		/// IDisposeの中身をコール
		/// </summary>
		public void Destroy()
		{
			// A disposed CompositeDisposable also disposes anything added to it later, so the page
			// is not meant to be used again after this.
			_disposable.Dispose();
		}

		/// <summary>
		/// xaml上配置しなおし
		/// </summary>
		/// <param name="FixedRect"></param>
		private void LayoutFix(Rectangle FixedRect)
		{
			// Resets everything to one rectangle: images and clip take FixedRect, the circles sit
			// on the corners of the fitted size, and CropRect is recalculated.
			AbsoluteLayout.SetLayoutBounds(backImage, FixedRect);
			AbsoluteLayout.SetLayoutBounds(foreImage, FixedRect);
			AbsoluteLayout.SetLayoutBounds(clipRealm, FixedRect);
			var CircleRect_Left = new Rectangle(0, 0, CircleSize, CircleSize);
			var CircleRect_Right = new Rectangle(ADJUSTED_WIDTH, 0, CircleSize, CircleSize);
			var CircleRect_Down_Left = new Rectangle(0, ADJUSTED_HEIGHT, CircleSize, CircleSize);
			var CircleRect_Down_Right = new Rectangle(ADJUSTED_WIDTH, ADJUSTED_HEIGHT, CircleSize, CircleSize);
			AbsoluteLayout.SetLayoutBounds(circle_leftup, CircleRect_Left);
			AbsoluteLayout.SetLayoutBounds(circle_rightup, CircleRect_Right);
			AbsoluteLayout.SetLayoutBounds(circle_leftdown, CircleRect_Down_Left);
			AbsoluteLayout.SetLayoutBounds(circle_rightdown, CircleRect_Down_Right);
			CropRectUpdate();
		}

		/// <summary>
		/// アスペクト比固定時のxaml上配置しなおし
		/// </summary>
		/// <param name="FixedRect"></param>
		/// <param name="ImageRect"></param>
		/// <param name="Order"></param>
		/// <param name="IsHeightChanged"></param>
		private void LayoutFix_RatioSet(Rectangle FixedRect,Rectangle ImageRect,double Order,bool IsHeightChanged)
		{
			// Order is the centring margin: with IsHeightChanged the top circles move down by it
			// and the bottom ones up, otherwise the left circles move right and the right ones
			// left.
			AbsoluteLayout.SetLayoutBounds(foreImage, ImageRect);
			AbsoluteLayout.SetLayoutBounds(clipRealm, FixedRect);
			Rectangle CircleRect_Left,CircleRect_Right,CircleRect_Down_Left,CircleRect_Down_Right;
			if (IsHeightChanged)
			{
				CircleRect_Left = new Rectangle(0, Order, CircleSize, CircleSize);
				CircleRect_Right = new Rectangle(ADJUSTED_WIDTH, Order, CircleSize, CircleSize);
				CircleRect_Down_Left = new Rectangle(0, ADJUSTED_HEIGHT - Order, CircleSize, CircleSize);
				CircleRect_Down_Right = new Rectangle(ADJUSTED_WIDTH, ADJUSTED_HEIGHT - Order, CircleSize, CircleSize);
			}
			else
			{
				CircleRect_Left = new Rectangle(Order, 0, CircleSize, CircleSize);
				CircleRect_Right = new Rectangle(ADJUSTED_WIDTH - Order, 0, CircleSize, CircleSize);
				CircleRect_Down_Left = new Rectangle(Order, ADJUSTED_HEIGHT, CircleSize, CircleSize);
				CircleRect_Down_Right = new Rectangle(ADJUSTED_WIDTH - Order, ADJUSTED_HEIGHT, CircleSize, CircleSize);
			}
			AbsoluteLayout.SetLayoutBounds(circle_leftup, CircleRect_Left);
			AbsoluteLayout.SetLayoutBounds(circle_rightup, CircleRect_Right);
			AbsoluteLayout.SetLayoutBounds(circle_leftdown, CircleRect_Down_Left);
			AbsoluteLayout.SetLayoutBounds(circle_rightdown, CircleRect_Down_Right);
			CropRectUpdate();
		}

		/// <summary>
		/// 新しい画像の表示に合わせてレイアウトを再設定
		/// </summary>
		private void ImageUpdate()
		{
			// The file just written becomes the shown one and a new save path is fetched, so the
			// next edit does not overwrite the file on display.
			TempImagePath = ImageSavePath;
			ImageSavePath = AppUtils.GetImagePathLocalArea(false);

			// The fitted size is recomputed from the new file, whose width and height change after
			// a crop or a quarter turn.
			var originalSize = DependencyService.Get<IGetImageSizeService>().GetImageSize(TempImagePath).Result;
			var SizeList = WidthHeightScrennAdjust(originalSize.Width, originalSize.Height);
			ADJUSTED_WIDTH = SizeList[0];
			ADJUSTED_HEIGHT = SizeList[1];
			var fixedRect = new Rectangle(0, 0, ADJUSTED_WIDTH, ADJUSTED_HEIGHT);
			LayoutFix(fixedRect);

			backImage.Source = ImageSource.FromFile(TempImagePath);
			foreImage.Source = ImageSource.FromFile(TempImagePath);
		}

		/// <summary>
		/// 処理状態管理用enum値
		/// </summary>
		private enum RunningProcess
		{
			/// <summary>
			/// Most actions start only from None; Crop and RectPan may be entered again by their
			/// own gesture, and Regist and Cancel are never cleared because the page closes.
			/// </summary>
			None,
			Crop,
			RectPan,
			Cancel,
			Regist,
			Rotate,
			Reset,
			Ratio
		}
	}
}
