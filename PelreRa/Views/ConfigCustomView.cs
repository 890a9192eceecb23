/*
 * Builds this view's whole interface in code. It stacks a back arrow, rail and turbo mode buttons,
 * a chart area and two stepper rows (range and power) in a seven-row grid. The rail and turbo
 * steppers sit in the same rows, and only the rail ones start visible. Small static helpers create
 * each repeated control and set its grid position, bindings, theme colour and tap handler.
 * Bindings resolve against a ConfigCustomViewModel set as the binding context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using PelreRa.ViewModels;
using PelreRa.Services;
using PelreRa.Models;

namespace PelreRa.Views
{
	public partial class ConfigCustomView : ContentView
	{
		/// <summary>
		/// These fields hold controls built in InitializeComponent. The turbo title labels,
		/// steppers, mode button and the rail-only chart grid are created hidden.
		/// </summary>
		private Grid gridButtonRail;
		private ImageButton ButtonRailImage;
		private Grid gridButtonTurbo;
		private ImageButton ButtonTurboImage;
		private Grid gridCanvasRailTurbo;
		private Image imageChart;
		private SKCanvasView CanvasChartViewRail;
		private SKCanvasView CanvasChartViewTurbo;
		private Grid gridCanvasRailOnly;
		private SKCanvasView CanvasChartViewRailOnly;
		private Label labelRangeRail;
		private Grid gridRangeRail;
		private Image BtnMinusLevelRailImage;
		private Label LabelRPMRail;
		private Image BtnPlusLevelRailImage;
		private Label labelPowerRail;
		private Grid gridPowerRail;
		private Image BtnMinusPowerRailImage;
		private Label LabelPowerRail;
		private Image BtnPlusPowerRailImage;
		private Label labelRangeTurbo;
		private Grid gridRangeTurbo;
		private Image BtnMinusLevelTurboImage;
		private Label LabelRPMTurbo;
		private Image BtnPlusLevelTurboImage;
		private Label labelPowerTurbo;
		private Grid gridPowerTurbo;
		private Image BtnMinusPowerTurboImage;
		private Label LabelPowerTurbo;
		private Image BtnPlusPowerTurboImage;

		public ConfigCustomView()
		{
			this.BindingContext = new ConfigCustomViewModel();
			InitializeComponent();
        }

		public SKCanvasView canvasView;

		/// <summary>
		/// The main grid's row heights (30, 50, 220, 30, 40, 30, 40) give row 0 the back arrow, row
		/// 1 the mode buttons and row 2 the charts. Rows 3 and 5 hold the titles, and rows 4 and 6
		/// hold the steppers.
		/// </summary>
		private void InitializeComponent()
		{
			BindingContext = new ConfigCustomViewModel();

			var rootLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(20, 0, 20, 0)
			};

			var mainGrid = new Grid();
			foreach (var height in new double[] { 30, 50, 220, 30, 40, 30, 40 })
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			// Back arrow
			var backArrowImage = new Image();
			Grid.SetRow(backArrowImage, 0);
			Grid.SetColumn(backArrowImage, 0);
			backArrowImage.SetBinding(Image.SourceProperty, "BackArrowImage");
			AddTapHandler(backArrowImage, TapGestureRecognizer_Tapped);
			mainGrid.Children.Add(backArrowImage);

			// Mode buttons
			var modeButtonsGrid = new Grid();
			Grid.SetRow(modeButtonsGrid, 1);
			Grid.SetColumn(modeButtonsGrid, 0);
			Grid.SetColumnSpan(modeButtonsGrid, 2);
			modeButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			modeButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			modeButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			gridButtonRail = new Grid { Padding = new Thickness(0, 5, 0, 0) };
			Grid.SetColumn(gridButtonRail, 0);
			ButtonRailImage = new ImageButton { BackgroundColor = Color.Transparent };
			ButtonRailImage.Clicked += RailBtn_Clicked;
			ButtonRailImage.SetDynamicResource(ImageButton.BorderColorProperty, "RedMainColor");
			ButtonRailImage.SetBinding(ImageButton.SourceProperty, "RailImage");
			ButtonRailImage.SetBinding(ImageButton.CommandProperty, "RailClickCommand");
			gridButtonRail.Children.Add(ButtonRailImage);
			modeButtonsGrid.Children.Add(gridButtonRail);

			gridButtonTurbo = new Grid { Padding = new Thickness(0, 5, 0, 0), IsVisible = false };
			Grid.SetColumn(gridButtonTurbo, 1);
			ButtonTurboImage = new ImageButton { BackgroundColor = Color.Transparent };
			ButtonTurboImage.Clicked += TurboBtn_Clicked;
			ButtonTurboImage.SetBinding(ImageButton.SourceProperty, "TurboImage");
			ButtonTurboImage.SetBinding(ImageButton.CommandProperty, "TurboClickCommand");
			gridButtonTurbo.Children.Add(ButtonTurboImage);
			modeButtonsGrid.Children.Add(gridButtonTurbo);

			mainGrid.Children.Add(modeButtonsGrid);

			// Charts
			var chartLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0, 10, 0, 0)
			};
			Grid.SetRow(chartLayout, 2);
			Grid.SetColumn(chartLayout, 0);
			Grid.SetColumnSpan(chartLayout, 2);

			gridCanvasRailTurbo = CreateChartGrid(true);
			imageChart = CreateChartImage();
			gridCanvasRailTurbo.Children.Add(imageChart);
			CanvasChartViewRail = CreateChartCanvas(new Thickness(20, 6, 20, 2), CanvasViewRail_PaintSurface);
			gridCanvasRailTurbo.Children.Add(CanvasChartViewRail);
			CanvasChartViewTurbo = CreateChartCanvas(new Thickness(10, 2, 10, 2), CanvasViewTurbo_PaintSurface);
			gridCanvasRailTurbo.Children.Add(CanvasChartViewTurbo);
			chartLayout.Children.Add(gridCanvasRailTurbo);

			gridCanvasRailOnly = CreateChartGrid(false);
			gridCanvasRailOnly.Children.Add(CreateChartImage());
			CanvasChartViewRailOnly = CreateChartCanvas(new Thickness(20, 6, 20, 2), CanvasViewRailOnly_PaintSurface);
			gridCanvasRailOnly.Children.Add(CanvasChartViewRailOnly);
			chartLayout.Children.Add(gridCanvasRailOnly);

			mainGrid.Children.Add(chartLayout);

			// Rail settings
			labelRangeRail = CreateTitleLabel("Range(RPM)", "RedMainColor", 3, true);
			mainGrid.Children.Add(labelRangeRail);

			BtnMinusLevelRailImage = CreateStepImage("ButtonMinus", 0, BtnMinusLevelRail);
			LabelRPMRail = CreateValueLabel("RedMainColor");
			BtnPlusLevelRailImage = CreateStepImage("ButtonPlus", 2, BtnPlusLevelRail);
			gridRangeRail = CreateStepperGrid(4, true, BtnMinusLevelRailImage, LabelRPMRail, BtnPlusLevelRailImage);
			mainGrid.Children.Add(gridRangeRail);

			labelPowerRail = CreateTitleLabel("Power Level", "RedMainColor", 5, true);
			mainGrid.Children.Add(labelPowerRail);

			BtnMinusPowerRailImage = CreateStepImage("ButtonMinus", 0, BtnMinusPowerRail);
			LabelPowerRail = CreateValueLabel("RedMainColor");
			BtnPlusPowerRailImage = CreateStepImage("ButtonPlus", 2, BtnPlusPowerRail);
			gridPowerRail = CreateStepperGrid(6, true, BtnMinusPowerRailImage, LabelPowerRail, BtnPlusPowerRailImage);
			mainGrid.Children.Add(gridPowerRail);

			// Turbo settings
			labelRangeTurbo = CreateTitleLabel("Range(RPM)", "TurboColor", 3, false);
			mainGrid.Children.Add(labelRangeTurbo);

			BtnMinusLevelTurboImage = CreateStepImage("ButtonMinus", 0, BtnMinusLevelTurbo);
			LabelRPMTurbo = CreateValueLabel("TurboColor");
			BtnPlusLevelTurboImage = CreateStepImage("ButtonPlus", 2, BtnPlusLevelTurbo);
			gridRangeTurbo = CreateStepperGrid(4, false, BtnMinusLevelTurboImage, LabelRPMTurbo, BtnPlusLevelTurboImage);
			mainGrid.Children.Add(gridRangeTurbo);

			labelPowerTurbo = CreateTitleLabel("Power Level", "TurboColor", 5, false);
			mainGrid.Children.Add(labelPowerTurbo);

			BtnMinusPowerTurboImage = CreateStepImage("ButtonMinus", 0, BtnMinusPowerTurbo);
			LabelPowerTurbo = CreateValueLabel("TurboColor");
			BtnPlusPowerTurboImage = CreateStepImage("ButtonPlus", 2, BtnPlusPowerTurbo);
			gridPowerTurbo = CreateStepperGrid(6, false, BtnMinusPowerTurboImage, LabelPowerTurbo, BtnPlusPowerTurboImage);
			mainGrid.Children.Add(gridPowerTurbo);

			rootLayout.Children.Add(mainGrid);
			Content = rootLayout;
		}

		private static void AddTapHandler(View view, EventHandler handler)
		{
			var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tap.Tapped += handler;
			view.GestureRecognizers.Add(tap);
		}

		/// <summary>
		/// A single star cell makes every child overlap. Children added later draw on top, so the
		/// canvases paint over the chart image.
		/// </summary>
		private static Grid CreateChartGrid(bool isVisible)
		{
			var grid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				IsVisible = isVisible
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			return grid;
		}

		/// <summary>
		/// Height 220 matches the chart row. Each chart grid gets its own instance bound to
		/// ImageGraphic.
		/// </summary>
		private static Image CreateChartImage()
		{
			var image = new Image
			{
				Aspect = Aspect.Fill,
				HeightRequest = 220
			};
			Grid.SetRow(image, 0);
			Grid.SetColumn(image, 0);
			Grid.SetColumnSpan(image, 2);
			image.SetBinding(Image.SourceProperty, "ImageGraphic");
			return image;
		}

		private static SKCanvasView CreateChartCanvas(Thickness margin, EventHandler<SKPaintSurfaceEventArgs> paintHandler)
		{
			var canvas = new SKCanvasView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = margin
			};
			Grid.SetRow(canvas, 0);
			Grid.SetColumn(canvas, 0);
			Grid.SetColumnSpan(canvas, 2);
			canvas.PaintSurface += paintHandler;
			return canvas;
		}

		/// <summary>
		/// The text colour comes from a dynamic resource, so it follows later changes to that
		/// resource key.
		/// </summary>
		private static Label CreateTitleLabel(string text, string colorKey, int row, bool isVisible)
		{
			var label = new Label
			{
				Text = text,
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.EndAndExpand,
				IsVisible = isVisible
			};
			label.SetDynamicResource(Label.TextColorProperty, colorKey);
			Grid.SetRow(label, row);
			Grid.SetColumn(label, 0);
			Grid.SetColumnSpan(label, 2);
			return label;
		}

		/// <summary>
		/// sourcePath is a binding path on the view model, such as ButtonMinus, not a file name.
		/// The column argument places the image in the stepper grid.
		/// </summary>
		private static Image CreateStepImage(string sourcePath, int column, EventHandler tappedHandler)
		{
			var image = new Image { BackgroundColor = Color.Transparent };
			image.SetBinding(Image.SourceProperty, sourcePath);
			Grid.SetColumn(image, column);
			AddTapHandler(image, tappedHandler);
			return image;
		}

		/// <summary>
		/// The label shows "00" until its text is set. The negative top padding lifts the 60-point
		/// digits inside the 50-high stepper row.
		/// </summary>
		private static Label CreateValueLabel(string colorKey)
		{
			var label = new Label
			{
				Padding = new Thickness(0, -15, 0, 0),
				Text = "00",
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = "SanFranciscoDisplayThin",
				FontSize = 60
			};
			label.SetDynamicResource(Label.TextColorProperty, colorKey);
			Grid.SetRow(label, 0);
			Grid.SetColumn(label, 1);
			Grid.SetRowSpan(label, 3);
			return label;
		}

		/// <summary>
		/// The three equal columns only line up because the helpers preset the columns: 0 for
		/// minus, 1 for the value and 2 for plus.
		/// </summary>
		private static Grid CreateStepperGrid(int row, bool isVisible, Image minusImage, Label valueLabel, Image plusImage)
		{
			var grid = new Grid
			{
				Padding = new Thickness(0, 5, 0, 0),
				IsVisible = isVisible
			};
			Grid.SetRow(grid, row);
			Grid.SetColumn(grid, 0);
			Grid.SetColumnSpan(grid, 2);
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.Children.Add(minusImage);
			grid.Children.Add(valueLabel);
			grid.Children.Add(plusImage);
			return grid;
		}
	}
}
