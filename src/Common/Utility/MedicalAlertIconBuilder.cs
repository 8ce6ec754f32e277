using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DomainModel.Core.Common.Utility
{
	public static class MedicalAlertIconBuilder
	{
		/// <summary>
		/// Builds a bitmap based off the medicalAlertIcon.
		/// If medicalAlertIcon is empty, only the background will be drawn.
		/// Examples of the medicalAlertIcon:
		/// empty
		/// square_blue_green_5
		/// </summary>
		/// <param name="medicalAlertIcon">a pipe delimited set of icon descriptions - see remarks</param>
		/// <param name="sizeDesired">the desired size of the icon</param>
		/// <param name="bgColor">the color of the background</param>
		/// <param name="isRotated">a value specifying if the icon should be rotated</param>
		/// <returns>a bitmap of the icon</returns>
		public static Bitmap BuildMedicalAlertIcon(string medicalAlertIcon, Size sizeDesired, Color bgColor, bool isRotated)
		{
			// The caller owns the returned bitmap and must dispose it; the brushes and pens used
			// to draw it are already released when this returns.
			return BuildBitmap(medicalAlertIcon, sizeDesired, bgColor, isRotated);
		}

		/// <summary>
		/// Builds a bitmap of a MedicalAlertIcon
		/// </summary>
		/// <param name="medicalAlertIcon">a pipe delimited set of icon descriptions - see remarks</param>
		/// <param name="bitmapSizeDesired">the desired size of the resulting bitmap</param>
		/// <param name="backgroundColor">the color of the bitmap's background</param>
		/// <param name="rotatedFlag">if true, then the icon will be rotated 90 degrees - this is to comply with the CNA's registry screen's desire</param>
		/// <returns>a bitmap</returns>
		private static Bitmap BuildBitmap(string medicalAlertIcon, Size bitmapSizeDesired, Color backgroundColor, bool rotatedFlag)
		{
			Bitmap result = null;

			// Parse failures never reach this caller; an unrecognised description yields an icon
			// with fewer shapes, or only the background.
			using (MedicalAlertShape shape = MedicalAlertShape.FactoryEatErrors(medicalAlertIcon, bitmapSizeDesired, backgroundColor, rotatedFlag))
			{
				result = shape.CreateBitmap();
			}

			return result;
		}

		/// <summary>
		/// A class that defines the MedicalAlertShape object
		/// </summary>
		private sealed class MedicalAlertShape : IDisposable
		{
			#region Data Members

			private MedicalAlertDrawAttributes m_drawAttributes;
			private List<IconDrawCommandBase> m_iconDrawCommands;

			#endregion

			#region Factory

			/// <summary>
			/// Factory method to build a MedicalAlertShape.  Any icon description that cannot be parsed is skipped - no exceptions are thrown to the caller.
			/// </summary>
			/// <param name="alertDesc">a pipe delimited set of icon descriptions - see class summary</param>
			/// <param name="bitmapSizeDesired">the desired resulting bitmap size</param>
			/// <param name="backgroundColor">the background color for the bitmap</param>
			/// <param name="rotatedFlag">if true, then the icon will be rotated 90 degrees - this is to comply with the CNA's registry screen's desire</param>
			/// <returns>a MedicalAlertShape</returns>
			public static MedicalAlertShape FactoryEatErrors(string alertDesc, Size bitmapSizeDesired, Color backgroundColor, bool rotatedFlag)
			{
				MedicalAlertDrawAttributes drawAttributes = new MedicalAlertDrawAttributes(bitmapSizeDesired, backgroundColor, rotatedFlag);
				MedicalAlertShape result = new MedicalAlertShape(drawAttributes);

				if (!string.IsNullOrEmpty(alertDesc))
				{
					// Each pipe-separated part becomes one draw command, painted in order, so
					// later shapes draw over earlier ones. For "circle_red|letter_white_A" the
					// letter lands on top of the circle.
					string[] shapeValues = alertDesc.Split('|');
					for (int i = 0; i < shapeValues.Length; i++)
					{
						try
						{
							// A null or empty part (for example from "a||b" or a trailing pipe),
							// an unknown shape name, a bad colour or a bad letter throws here.
							// Only that part is dropped and the rest still draw.
							IconDrawCommandBase iconDrawCommand = IconDrawCommandBase.Factory(shapeValues[i], drawAttributes);
							result.m_iconDrawCommands.Add(iconDrawCommand);
						}
						catch (Exception)
						{
							//so, eat the error
						}
					}
				}

				return result;
			}

			/// <summary>
			/// Factory method to build a MedicalAlertShape.  None of the exceptions are caught - if the alertDesc is null, has characters in it that aren't recognized, has incorrect dimensions specified, rotation, etc...
			/// </summary>
			/// <param name="alertDesc">a pipe delimited set of icon descriptions - see class summary</param>
			/// <param name="backgroundColor">the background color for the bitmap</param>
			/// <param name="rotatedFlag">if true, then the icon will be rotated 90 degrees - this is to comply with the CNA's registry screen's desire</param>
			/// <returns>a MedicalAlertShape</returns>
			public static MedicalAlertShape Factory(string alertDesc, Size bitmapSizeDesired, Color backgroundColor, bool rotatedFlag)
			{
				// Unlike FactoryEatErrors, an empty description is rejected, and any bad part
				// aborts the whole build.
				if (string.IsNullOrEmpty(alertDesc))
				{
					throw new ArgumentNullException("alertDesc");
				}

				MedicalAlertDrawAttributes drawAttributes = new MedicalAlertDrawAttributes(bitmapSizeDesired, backgroundColor, rotatedFlag);
				MedicalAlertShape result = new MedicalAlertShape(drawAttributes);

				foreach (string shapeValue in alertDesc.Split('|'))
				{
					IconDrawCommandBase iconDrawCommand = IconDrawCommandBase.Factory(shapeValue, drawAttributes);
					result.m_iconDrawCommands.Add(iconDrawCommand);
				}

				return result;
			}

			/// <summary>
			/// Private constructor for the MedicalAlertShape
			/// </summary>
			/// <param name="drawAttributes">the DrawAttributes containing the size and attributes associated in drawing the shape</param>
			private MedicalAlertShape(MedicalAlertDrawAttributes drawAttributes)
			{
				m_drawAttributes = drawAttributes;
				m_iconDrawCommands = new List<IconDrawCommandBase>();
			}

			#endregion

			#region Creational Method

			public Bitmap CreateBitmap()
			{
				// The background is cleared before any command draws, so a shape list with no
				// commands still gives a filled bitmap.
				Bitmap result = new Bitmap(m_drawAttributes.BitmapSizeDesired.Width, m_drawAttributes.BitmapSizeDesired.Height);
				using (Graphics graphicsOutput = Graphics.FromImage(result))
				{
					graphicsOutput.Clear(m_drawAttributes.BackgroundColor);
					graphicsOutput.SmoothingMode = SmoothingMode.AntiAlias;

					foreach (IconDrawCommandBase iconDrawCommand in m_iconDrawCommands)
					{
						iconDrawCommand.DrawIcon(graphicsOutput);
					}
				}

				// Rotation runs after drawing, so each shape's geometry is computed for the
				// unrotated size. A 40x20 request comes back as a 20x40 bitmap.
				if (m_drawAttributes.RotatedFlag)
				{
					result.RotateFlip(RotateFlipType.Rotate90FlipNone);
				}

				return result;
			}

			#endregion


			/// <summary>
			/// Disposes only the cached brushes and pens of the commands; the bitmap from
			/// CreateBitmap is not owned here.
			/// </summary>
			public void Dispose()
			{
				foreach (IconDrawCommandBase iconDrawCommand in m_iconDrawCommands)
				{
					iconDrawCommand.Dispose();
				}
			}

			#region Helper Class - MedicalAlertDrawAttributes

			/// <summary>
			/// This class holds all of the attributes used when drawing the bitmap
			/// </summary>
			private class MedicalAlertDrawAttributes
			{
				#region Data Members

				//the size of the image being created
				private readonly Size m_bitmapSizeDesired;

				//the recatangle that is used to draw the icon within
				private readonly RectangleF m_iconRectangle;

				//the width of the pen used to draw the icon
				private readonly float m_penWidth;

				//the color of the background
				private readonly Color m_backgroundColor;

				//if true, then the icon will be rotated 90 degrees - this is to comply with the CNA's registry screen's desire
				private readonly bool m_rotatedFlag;

				#endregion

				#region Constructor

				public MedicalAlertDrawAttributes(Size bitmapSizeDesired, Color backgroundColor, bool rotatedFlag)
				{
					m_bitmapSizeDesired = bitmapSizeDesired;

					// Ten percent padding on each side, floored. For a 32x32 bitmap the padding is
					// 3, giving the icon rectangle (3,3,26,26).
					int xPadding = (int) Math.Floor(m_bitmapSizeDesired.Width * 0.1);
					int yPadding = (int) Math.Floor(m_bitmapSizeDesired.Height * 0.1);
					m_iconRectangle = new RectangleF(xPadding, yPadding, m_bitmapSizeDesired.Width - (xPadding * 2), m_bitmapSizeDesired.Height - (yPadding * 2));
					// The sum is halved with integer division before scaling. For 32x32 this is
					// ceil(32 * 0.03) = ceil(0.96) = 1. For 100x50 it is ceil(75 * 0.03) = 3.
					m_penWidth = (float) Math.Ceiling((m_bitmapSizeDesired.Width + m_bitmapSizeDesired.Height) / 2 * 0.03);

					m_backgroundColor = backgroundColor;
					m_rotatedFlag = rotatedFlag;
				}

				#endregion

				#region Public Properties

				/// <summary>
				/// The BitmapSizeDesired is used to hold the desired size of the resulting icon
				/// </summary>
				public Size BitmapSizeDesired
				{
					get
					{
						return m_bitmapSizeDesired;
					}
				}

				/// <summary>
				/// the background color of the image being created
				/// </summary>
				public Color BackgroundColor
				{
					get
					{
						return m_backgroundColor;
					}
				}

				/// <summary>
				/// the RectangleF that defines the feature that should be drawn
				/// </summary>
				public RectangleF IconRectangle
				{
					get
					{
						return m_iconRectangle;
					}
				}

				/// <summary>
				/// the width of the pen used to draw the figure's border
				/// </summary>
				public float PenWidth
				{
					get
					{
						return m_penWidth;
					}
				}

				/// <summary>
				/// if true, then the icon will be rotated 90 degrees - this is to comply with the CNA's registry screen's desire
				/// </summary>
				public bool RotatedFlag
				{
					get
					{
						return m_rotatedFlag;
					}
				}

				#endregion
			}

			#endregion


			#region Helper Classes - IconDrawCommand Classes

			/// <summary>
			/// Each subclass is built by reflection through Activator.CreateInstance, so it needs a
			/// public parameterless constructor.
			/// </summary>
			private abstract class IconDrawCommandBase : IDisposable
			{
				#region Static Constructor and factory method

				//know the different sub classes that are supported
				private static Dictionary<string, Type> s_drawCommandTypes;
				static IconDrawCommandBase()
				{
					s_drawCommandTypes = new Dictionary<string, Type>();
					s_drawCommandTypes["circle"] = typeof(IconDrawCommandCircle);
					s_drawCommandTypes["empty"] = typeof(IconDrawCommandEmpty);
					s_drawCommandTypes["heart"] = typeof(IconDrawCommandHeart);
					s_drawCommandTypes["letter"] = typeof(IconDrawCommandLetter);
					s_drawCommandTypes["square"] = typeof(IconDrawCommandSquare);
					s_drawCommandTypes["star"] = typeof(IconDrawCommandStar);
					s_drawCommandTypes["triangle"] = typeof(IconDrawCommandTriangle);
				}

				/// <summary>
				/// Factory method for this icon draw command
				/// </summary>
				/// <param name="drawCommandDesc"></param>
				/// <param name="drawAttributes"></param>
				/// <returns></returns>
				public static IconDrawCommandBase Factory(string drawCommandDesc, MedicalAlertDrawAttributes drawAttributes)
				{
					// An empty segment throws here. FactoryEatErrors swallows this, but Factory
					// lets it reach the caller.
					if (string.IsNullOrEmpty(drawCommandDesc))
					{ throw new ArgumentNullException("drawCommandDesc"); }

					string[] drawCommandValues = drawCommandDesc.Split('_');

					//expecting: [string value]
					string drawCommand = null;
					if (drawCommandValues.Length >= 1)
					{ drawCommand = drawCommandValues[0]; }
					if (string.IsNullOrEmpty(drawCommand))
					{ throw new ArgumentException("Shape is required when specifying icon alert", "drawCommandDesc"); }
					// Only the shape name is lowercased, so "Circle_Red" works. The dictionary
					// indexer throws KeyNotFoundException for names it does not hold.
					drawCommand = drawCommand.ToLower();

					Type iconDrawCommandType = s_drawCommandTypes[drawCommand];
					IconDrawCommandBase result = (IconDrawCommandBase)Activator.CreateInstance(iconDrawCommandType);
					// Draw attributes are assigned after ParseConfig, so ParseShapeConfig
					// overrides must not read DrawAttributes or BorderPen.
					result.ParseConfig(drawCommandValues);
					result.m_drawAttributes = drawAttributes;
					return result;
				}

				#endregion

				#region Data Protected (Derived Access) Properties

				/// <summary>
				/// Property to access the draw attributes
				/// </summary>
				protected MedicalAlertDrawAttributes DrawAttributes
				{
					get
					{
						return m_drawAttributes;
					}
				}

				/// <summary>
				/// Property to access the SolidBrush used to draw the icon
				/// </summary>
				protected SolidBrush PrimaryBrush
				{
					// The brush is created lazily and cached until Dispose, so one command drawn
					// many times reuses the same brush.
					get
					{
						if (m_primaryBrush == null)
						{
							m_primaryBrush = new SolidBrush(m_iconColors.PrimaryColor);
						}
						return m_primaryBrush;
					}
				}

				/// <summary>
				/// Property to the Pen used to draw the icon's border
				/// </summary>
				protected Pen BorderPen
				{
					get
					{
						if (m_borderPen == null)
						{
							m_borderPen = new Pen(m_iconColors.BorderColor, m_drawAttributes.PenWidth);
						}

						return m_borderPen;
					}
				}

				#endregion


				public void Dispose()
				{
					if (m_primaryBrush != null)
					{
						m_primaryBrush.Dispose();
						m_primaryBrush = null;
					}

					if (m_borderPen != null)
					{
						m_borderPen.Dispose();
						m_borderPen = null;
					}
				}
				#region Abstract Method

				/// <summary>
				/// Method to draw the icon.  This should assume that draw attributes are accessible
				/// </summary>
				/// <param name="output">the graphics object being outputted to</param>
				public abstract void DrawIcon(Graphics output);

				#endregion

				#region Stub Method for parsing the shape's description

				protected virtual void ParseShapeConfig(string configValue)
				{
				}

				#endregion


				#region Readonly Data Members

				/// <summary>
				/// Expects the layout shape_colour[_extra]. The third part is passed on as null
				/// when it is absent, and any parts after it are ignored.
				/// </summary>
				protected void ParseConfig(string[] configValues)
				{
					string color = null;
					if (configValues.Length >= 2)
					{ color = configValues[1]; }
					if (string.IsNullOrEmpty(color))
					{ throw new ArgumentException("Color is required when specifying icon alert", "drawCommandDesc"); }
					m_iconColors = MedicalAlertColor.Factory(color);

					string shapeDesc = null;
					if (configValues.Length >= 3)
					{ shapeDesc = configValues[2]; }
					ParseShapeConfig(shapeDesc);
				}
				#endregion

				#region Private Data Members

				private MedicalAlertDrawAttributes m_drawAttributes;
				private MedicalAlertColor m_iconColors;
				private SolidBrush m_primaryBrush;
				private Pen m_borderPen;

				#endregion

				#region Helper Class - MedicalAlertColor

				private sealed class MedicalAlertColor
				{
					#region Static Factory

					/// <summary>
					/// Factory method for this class
					/// </summary>
					/// <param name="colorDesc"></param>
					/// <returns></returns>
					public static MedicalAlertColor Factory(string colorDesc)
					{
						if (string.IsNullOrEmpty(colorDesc))
						{ throw new ArgumentNullException("colorDesc"); }

						MedicalAlertColor result = null;

						colorDesc = colorDesc.ToLower();
						// "0xRRGGBB" form. At least 8 characters are required, or Substring
						// throws. Alpha is always opaque, and the border is derived at two thirds
						// brightness by the one-argument constructor.
						if (colorDesc.StartsWith("0x"))
						{ result = new MedicalAlertColor(Color.FromArgb(255, int.Parse(colorDesc.Substring(2, 2), System.Globalization.NumberStyles.HexNumber), int.Parse(colorDesc.Substring(4, 2), System.Globalization.NumberStyles.HexNumber), int.Parse(colorDesc.Substring(6, 2), System.Globalization.NumberStyles.HexNumber))); }
						else
						{
							switch (colorDesc)
							{
								case "black":
									// Black is the one named colour that keeps its own border
									// colour, because two thirds of zero would give the same
									// result anyway.
									result = new MedicalAlertColor(Color.Black, Color.Black);
									break;
								case "green":
									result = new MedicalAlertColor(Color.FromArgb(0, 0xCC, 0));
									break;
								case "red":
									result = new MedicalAlertColor(Color.FromArgb(0xCC, 0, 0));
									break;
								case "yellow":
									result = new MedicalAlertColor(Color.FromArgb(255, 0xCC, 0x33));
									break;
								case "blue":
									result = new MedicalAlertColor(Color.FromArgb(0x66, 0x99, 0xCC));
									break;
								case "white":
									result = new MedicalAlertColor(Color.FromArgb(255, 255, 255));
									break;
								default:
									throw new ArgumentException("Could not parse", colorDesc);
							}
						}
						return result;
					}

					#endregion

					#region Constructor

					private MedicalAlertColor(Color primaryColor, Color borderColor)
					{
						this.m_primaryColor = primaryColor;
						this.m_borderColor = borderColor;
					}

					private MedicalAlertColor(Color primaryColor)
					{
						this.m_primaryColor = primaryColor;
						// Integer arithmetic darkens each channel to two thirds, truncating. For
						// example, 0xCC (204) becomes 136, and 255 becomes 170.
						this.m_borderColor = Color.FromArgb(255, primaryColor.R * 2 / 3, primaryColor.G * 2 / 3, primaryColor.B * 2 / 3);
					}

					#endregion

					#region Data Members

					/// <summary>
					/// the color used to draw the icon
					/// </summary>
					public Color PrimaryColor
					{
						get { return m_primaryColor; }
					}

					/// <summary>
					/// the color used to draw the border
					/// </summary>
					public Color BorderColor
					{
						get { return m_borderColor; }
					}
					private readonly Color m_primaryColor;
					private readonly Color m_borderColor;
					#endregion
				}

				#endregion

				#region Helper Class - IconDrawCommandEmpty

				/// <summary>
				/// The empty icon is usually specified when the alert icon should not be drawn
				/// </summary>
				private sealed class IconDrawCommandEmpty : IconDrawCommandBase
				{
					public override void DrawIcon(Graphics output)
					{ //no action
					}
				}

				#endregion

				#region Helper Class - IconDrawCommandSquare

				private sealed class IconDrawCommandSquare : IconDrawCommandBase
				{
					public override void DrawIcon(Graphics output)
					{
						RectangleF squareRect = DrawAttributes.IconRectangle;

						output.FillRectangle(PrimaryBrush, squareRect);
						output.DrawRectangle(BorderPen, squareRect.X, squareRect.Y, squareRect.Width, squareRect.Height);
					}
				}

				#endregion

				#region Helper Class - IconDrawCommandTriangle

				private sealed class IconDrawCommandTriangle : IconDrawCommandBase
				{
					public override void DrawIcon(Graphics output)
					{
						RectangleF rect = DrawAttributes.IconRectangle;

						// 1 - sqrt(3)/2 (about 0.134) lowers the apex so that the base width and
						// the height form an equilateral triangle when the rectangle is square.
						const float interceptAt = 0.1339746f;

						PointF[] points = new PointF[] {
							new PointF(rect.X, rect.Bottom),
							new PointF(rect.Right, rect.Bottom),
							new PointF(rect.X + (rect.Width/2), rect.Y + (rect.Height * interceptAt))};

						output.FillPolygon(PrimaryBrush, points);
						output.DrawPolygon(BorderPen, points);
					}
				}

				#endregion

				#region Helper Class - IconDrawCommandCircle

				private sealed class IconDrawCommandCircle : IconDrawCommandBase
				{
					public override void DrawIcon(Graphics output)
					{
						RectangleF rect = DrawAttributes.IconRectangle;

						output.FillEllipse(PrimaryBrush, rect);
						output.DrawEllipse(BorderPen, rect);
					}
				}

				#endregion

				#region Helper Class - IconDrawCommandLetter

				private sealed class IconDrawCommandLetter : IconDrawCommandBase
				{
					private string m_letter;

					private string Letter
					{
						set
						{
							if (string.IsNullOrEmpty(value))
							{ throw new ArgumentNullException("Letter value"); }
							if (value.Length != 1)
							{ throw new ArgumentException("Must be one character long", "Letter"); }
							m_letter = value;
						}
					}

					/// <summary>
					/// A letter command needs exactly one character in its third part. A missing or
					/// longer value throws, so the command is skipped or rejected.
					/// </summary>
					protected override void ParseShapeConfig(string ParseShapeConfig)
					{
						Letter = ParseShapeConfig;
					}

					public override void DrawIcon(Graphics output)
					{
						RectangleF rect = DrawAttributes.IconRectangle;
						// The font's pixel size equals the rectangle height. The text is centred
						// horizontally on its measured width and vertically on the font's line
						// height.
						using (Font font = new Font("Arial", rect.Height, FontStyle.Bold, GraphicsUnit.Pixel))
						{
							SizeF letterSize = output.MeasureString(m_letter, font);
							Point offset = new Point(
								((int)rect.X + (int)Math.Ceiling((rect.Width - letterSize.Width) / 2)),
								((int)rect.Y + (int)Math.Floor((rect.Height - font.Height) / 2)));
							output.DrawString(m_letter, font, PrimaryBrush, offset);
						}
					}
				}

				#endregion

				#region Helper Class - IconDrawCommandStar

				private sealed class IconDrawCommandStar : IconDrawCommandBase
				{
					/// <summary>
					/// draw a star, where one point of the star is up
					/// </summary>
					/// <param name="output"></param>
					public override void DrawIcon(Graphics output)
					{
						RectangleF rect = DrawAttributes.IconRectangle;

						// The radius comes from the height alone, so on a wide rectangle the star
						// is narrower than the box.
						float radius = rect.Height / 2;  //determined by the height

						float xCenter = rect.X + rect.Width / 2;
						float yCenter = rect.Y + rect.Height / 2;
						// Shifts the star down by 5% of the height, floored, because the five
						// outer points extend less far below the centre than the top point extends
						// above it.
						yCenter += (float)Math.Floor(rect.Height * 0.05);

						float piOver5 = (float)Math.Sin(Math.PI / 5);
						float twoPiOver5 = (float)Math.Sin(2 * Math.PI / 5);

						float cosPiOver5 = (float)Math.Cos(Math.PI / 5);
						float cosTwoPiOver5 = (float)Math.Cos(2 * Math.PI / 5);

						// Inner-vertex radius for a regular five-pointed star:
						// R·cos(72°)/cos(36°), about 0.382·R.
						float altRadius = radius * cosTwoPiOver5 / cosPiOver5;

						// Outer and inner vertices alternate clockwise, starting from the top
						// point.
						PointF[] points = new PointF[10];
						points[0] = new PointF(xCenter, yCenter - radius);
						points[1] = new PointF(xCenter + (altRadius * piOver5), yCenter - (altRadius * cosPiOver5));
						points[2] = new PointF(xCenter + (radius * twoPiOver5), yCenter - (radius * cosTwoPiOver5));
						points[3] = new PointF(xCenter + (altRadius * twoPiOver5), yCenter + (altRadius * cosTwoPiOver5));
						points[4] = new PointF(xCenter + (radius * piOver5), yCenter + (radius * cosPiOver5));
						points[5] = new PointF(xCenter, yCenter + altRadius);
						points[6] = new PointF(xCenter - (radius * piOver5), yCenter + (radius * cosPiOver5));
						points[7] = new PointF(xCenter - (altRadius * twoPiOver5), yCenter + (altRadius * cosTwoPiOver5));
						points[8] = new PointF(xCenter - (radius * twoPiOver5), yCenter - (radius * cosTwoPiOver5));
						points[9] = new PointF(xCenter - (altRadius * piOver5), yCenter - (altRadius * cosPiOver5));

						output.FillPolygon(PrimaryBrush, points);
						output.DrawPolygon(BorderPen, points);
					}
				}

				#endregion

				#region Helper Class - IconDrawCommandHeart

				private sealed class IconDrawCommandHeart : IconDrawCommandBase
				{
					/// <summary>
					/// Draw a heart, fitting it to the max size specified in the DrawCommand
					/// </summary>
					/// <param name="output"></param>
					public override void DrawIcon(Graphics output)
					{
						RectangleF rect = DrawAttributes.IconRectangle;

						float multiplier = 1f;
						int numberOfPoints = 10;

						//calculate a factor off the draw area
						double maxValueXForDrawArea = rect.Width / 2;
						double maxValueYForDrawArea = rect.Height;

						//calculate a set of points that fit the heart
						List<PointF> points = new List<PointF>(numberOfPoints);
						// Eleven points, inclusive, sample the angle from 0 to 60 degrees. The
						// multiplier only ever shrinks, so the last shrink fits every sampled
						// point inside half the width and the full height.
						for (int i = 0; i <= numberOfPoints; i++)
						{
							double currentAngle = 60f * i / numberOfPoints;
							double currentAngleRadians = Math.PI * currentAngle / 180; //degrees to radians

							double xValue = (-currentAngle * currentAngle + 40 * currentAngle + 1200) * Math.Sin(currentAngleRadians);

							//if either of the factors are too large to fit into the image, resize the entire model to fit
							if (xValue * multiplier > maxValueXForDrawArea)
							{
								multiplier = (float)(maxValueXForDrawArea / xValue);
							}

							double yValue = (-currentAngle * currentAngle + 40 * currentAngle + 1200) * Math.Cos(currentAngleRadians);

							if (yValue * multiplier > maxValueYForDrawArea)
							{
								multiplier = (float)(maxValueYForDrawArea / yValue);
							}

							points.Add(new PointF((float)xValue, (float)yValue));
						}

						//by the time we get here, the multiplier needed to fit the heart within the drawing area!

						//this is hackish, but the algorithm above gets the shape to the best possible fit, so just run through the 
						//data structure again, and adjust all of the X axis points to the center - also, adjust all of the points to the 
						//proper location in the Bitmap
						List<PointF> leftPoints = new List<PointF>(points.Count);
						List<PointF> rightPoints = new List<PointF>(points.Count);
						float penOffset = m_drawAttributes.PenWidth;

						for (int i = 0; i < points.Count; i++)
						{
							PointF current = points[i];

							// Each half is mirrored about the centre line, and y is flipped so
							// that the curve rises from the bottom. A third of the pen width pulls
							// both halves inward so their borders meet.
							PointF electronPoint = new PointF((float)(rect.X + rect.Width / 2 - current.X * multiplier + penOffset / 3),
												   (float)(rect.Y + rect.Height - current.Y * multiplier));
							leftPoints.Add(electronPoint);

							electronPoint = new PointF((float)(rect.X + rect.Width / 2 + current.X * multiplier - penOffset / 3),
									(float)(rect.Y + rect.Height - current.Y * multiplier));
							rightPoints.Add(electronPoint);
						}


						const float tension = 0.5f;  //pull in the lines a little
						const float fillTension = 0.1f;  //mostly centripital forces

						PointF[] leftPointsArray = leftPoints.ToArray();
						PointF[] rightPointsArray = rightPoints.ToArray();

						//fill the heart (this is to keep the pen from penetrating and causing an 'edge' in the heart - this only happens with the GDI drawing engine
						output.FillClosedCurve(PrimaryBrush, leftPointsArray, FillMode.Winding, fillTension);
						output.FillClosedCurve(PrimaryBrush, rightPointsArray, FillMode.Winding, fillTension);

						//draw the lines for both sides
						output.DrawCurve(BorderPen, leftPointsArray, tension);
						output.DrawCurve(BorderPen, rightPointsArray, tension);
					}
				}

				#endregion
			}

			#endregion
		}
	}
}
