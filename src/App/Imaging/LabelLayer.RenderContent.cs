/*
 * Draws a grid's named cells into a WPF ContainerVisual and provides grid-distance and
 * neighbour-matching helpers. RenderContent groups cells whose state fails HasValidName by Name.
 * It draws each one in the visible vertical band, clipped to an arc geometry, with an optional
 * tint, and outlines the cell at OffsetX. After the drawing context closes, it adds the visual and
 * then draws a drag preview of the selected cell on top. HasNearbyValue relies on
 * ComputeAlignedDistance, which measures distance according to Alignment2, to find an equal string
 * near a cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace App.Imaging
{
internal partial class LabelLayer : ClampedRange
{
/// <summary>
/// Nothing is added when ElementsById is empty. Cells are drawn only when the count exceeds a
/// threshold from PackedDataReader and IsInitialized is false; otherwise an empty visual is still
/// added.
/// </summary>
public override void RenderContent ( ContainerVisual container , double zoom , double cellSize , double visibleTop , double visibleHeight , bool isExport , BackgroundWorker worker , double progressStart , double progressRange )
{
if ( ElementsById . Count == 0 )
{
return ;
}
Rect selectedBounds = default ( Rect ) ;
DrawingVisual visual = new DrawingVisual ( ) ;
DrawingContext context = visual . RenderOpen ( ) ;
// The finally block closes the context even if drawing throws, so the visual is complete before it
// goes into the container.
try
{
double arcDepth = PackedDataReader . ReadDouble ( 9208 ) ;
double scaled = ComputeScaled ( zoom , cellSize ) ;
double inset = PackedDataReader . ReadDouble ( 9216 ) ;
double fontSize = PackedDataReader . ReadDouble ( 9224 ) ;
double computed = Compute ( zoom , cellSize ) ;
if ( ElementsById . Count > PackedDataReader . ReadInt32 ( 9232 ) && ! IsInitialized )
{
// Grouping by Name makes cells that share a name draw one after another, in the dictionary's
// enumeration order.
Dictionary<string , List<int> > cellsByName = new Dictionary<string , List<int> > ( ) ;
// The start, limit offset and step of both loops come from PackedDataReader; cells that fail
// IsCellVisible are skipped.
for ( int column = PackedDataReader . ReadInt32 ( 9236 ) ; column <= RowCount + PackedDataReader . ReadInt32 ( 9256 ) ; column += PackedDataReader . ReadInt32 ( 9252 ) )
{
for ( int row = PackedDataReader . ReadInt32 ( 9240 ) ; row <= ColumnCount + PackedDataReader . ReadInt32 ( 9248 ) ; row += PackedDataReader . ReadInt32 ( 9244 ) )
{
if ( IsCellVisible ( column , row ) )
{
int index = ComputeIndex ( column , row ) ;
if ( ElementsById . ContainsKey ( index ) )
{
CalibrationState state = ElementsById [ index ] ;
if ( state != null && ! state . HasValidName ( ) )
{
if ( ! cellsByName . ContainsKey ( state . Name ) )
{
cellsByName [ state . Name ] = new List<int> ( ) ;
}
cellsByName [ state . Name ] . Add ( index ) ;
}
}
}
}
}
int counter = PackedDataReader . ReadInt32 ( 9260 ) ;
foreach ( KeyValuePair<string , List<int> > entry in cellsByName )
{
foreach ( int cell in entry . Value )
{
counter += PackedDataReader . ReadInt32 ( 9264 ) ;
// The non-short-circuit & evaluates both operands, and progress is reported only for an export
// with a worker.
if ( worker != null & isExport )
{
// The divisor uses integer division of the element count. For example, if it works out to 10,
// progress is reported at counters 10, 20, 30 and so on.
if ( counter % ( PackedDataReader . ReadInt32 ( 9268 ) + ElementsById . Count / PackedDataReader . ReadInt32 ( 9272 ) ) == 0 )
{
worker . ReportProgress ( ( int ) ( progressStart + progressRange * ( PackedDataReader . ReadDouble ( 9276 ) * counter / ElementsById . Count ) ) ) ;
}
}
int halfIndex = ToHalfIndex ( cell ) ;
int parityOffset = ToParityOffset ( cell ) ;
ShapeBuilder shape = ( ShapeBuilder ) ElementsById [ cell ] ;
Rect bounds = ShapeBuilder . GetShapeBounds ( scaled , inset , computed , zoom , cellSize , RowCount , ColumnCount , halfIndex , parityOffset , Alignment2 ) ;
// Cells lying wholly above visibleTop or wholly below visibleTop plus visibleHeight, allowing a
// margin from PackedDataReader, are not drawn.
if ( ! ( bounds . Y + bounds . Height < visibleTop - PackedDataReader . ReadDouble ( 9284 ) ) && ! ( bounds . Y > visibleTop + visibleHeight + PackedDataReader . ReadDouble ( 9292 ) ) )
{
if ( ! shape . HasValidName ( ) )
{
Geometry clip = ShapeBuilder . CreateArcGeometry ( scaled , inset , computed , arcDepth , zoom , cellSize , RowCount , ColumnCount , halfIndex , parityOffset , Alignment2 ) ;
TransformGroup transform = new TransformGroup ( ) ;
// A locked shape gets a matrix transform anchored at the right edge of its bounds (X plus Width);
// any other shape is translated to the top-left corner.
if ( shape . IsLocked )
{
transform . Children . Add ( new MatrixTransform ( PackedDataReader . ReadDouble ( 9300 ) , PackedDataReader . ReadDouble ( 9308 ) , PackedDataReader . ReadDouble ( 9316 ) , PackedDataReader . ReadDouble ( 9324 ) , bounds . X + bounds . Width , bounds . Y ) ) ;
}
else
{
transform . Children . Add ( new TranslateTransform ( bounds . X , bounds . Y ) ) ;
}
// The clip is pushed before the transform, so the Pop that follows DrawPage removes only the
// transform. The tint is then drawn in untransformed coordinates but still clipped.
context . PushClip ( clip ) ;
context . PushTransform ( transform ) ;
Viewport viewport = null ;
if ( NamedItems . ContainsKey ( shape . Name ) )
{
viewport = NamedItems [ shape . Name ] ;
}
DrawPage ( context , shape . Name , isExport , PackedDataReader . ReadInt32 ( 9332 ) != 0 , new Rect ( PackedDataReader . ReadDouble ( 9336 ) , PackedDataReader . ReadDouble ( 9344 ) , bounds . Width , bounds . Height ) , viewport , fontSize , arcDepth - inset ) ;
context . Pop ( ) ;
if ( shape . Coefficients != null )
{
FileEntry tint = PropertiesById [ cell ] ;
// Alpha grows with Delay and one entry of Coefficients, then is capped at a ceiling read from
// PackedDataReader before the byte conversion.
double alpha = PackedDataReader . ReadDouble ( 9352 ) * Delay * ( shape . Coefficients [ PackedDataReader . ReadInt32 ( 9360 ) ] / PackedDataReader . ReadDouble ( 9364 ) ) ;
if ( alpha > PackedDataReader . ReadDouble ( 9372 ) )
{
alpha = PackedDataReader . ReadDouble ( 9380 ) ;
}
context . DrawRectangle ( new SolidColorBrush ( Color . FromArgb ( ( byte ) ( PackedDataReader . ReadDouble ( 9388 ) * alpha ) , ( byte ) ( PackedDataReader . ReadDouble ( 9396 ) * tint . Red ) , ( byte ) ( PackedDataReader . ReadDouble ( 9404 ) * tint . Green ) , ( byte ) ( PackedDataReader . ReadDouble ( 9412 ) * tint . Blue ) ) ) , null , bounds ) ;
}
// This Pop removes the clip.
context . Pop ( ) ;
// Only on screen is the selected cell outlined, with a black pen and then a white pen over the
// same clip, and its bounds kept for the drag preview.
if ( ! isExport && OffsetX == cell )
{
selectedBounds = bounds ;
context . DrawGeometry ( null , new Pen ( Brushes . Black , PackedDataReader . ReadDouble ( 9420 ) ) , clip ) ;
context . DrawGeometry ( null , new Pen ( Brushes . White , PackedDataReader . ReadDouble ( 9428 ) ) , clip ) ;
}
}
}
}
}
}
}
finally
{
if ( context != null )
{
context . Close ( ) ;
}
}
// The image cache is cleared after an export.
if ( isExport )
{
DrawingHelper . ClearImageCache ( ) ;
}
container . Children . Add ( visual ) ;
// If the selected cell was not drawn above, selectedBounds stays at default(Rect): zero size at
// the origin.
if ( OffsetX >= PackedDataReader . ReadInt32 ( 9436 ) && ! isExport )
{
ShapeBuilder selected = ( ShapeBuilder ) ElementsById [ OffsetX ] ;
if ( ShowRulers && ( int ) CursorKind != PackedDataReader . ReadInt32 ( 9440 ) && ( int ) CursorKind != PackedDataReader . ReadInt32 ( 9444 ) )
{
if ( ! selected . HasValidName ( ) )
{
// The preview is shifted by the drag offset, LastPoint minus OriginPoint, while keeping its size.
Rect draggedBounds = new Rect ( selectedBounds . X + ( LastPoint . X - OriginPoint . X ) , selectedBounds . Y + ( LastPoint . Y - OriginPoint . Y ) , selectedBounds . Width , selectedBounds . Height ) ;
Viewport selectedViewport = null ;
if ( NamedItems . ContainsKey ( selected . Name ) )
{
selectedViewport = NamedItems [ selected . Name ] ;
}
// Because this draws into the container after the visual was added, the preview appears on top of
// the cells.
DrawPage ( container , selected . Name , isExport , PackedDataReader . ReadInt32 ( 9448 ) != 0 , draggedBounds , selectedViewport , PackedDataReader . ReadDouble ( 9452 ) ) ;
}
}
}
}
public override string GetStatusText ( )
{
return PackedStringReader . ReadString ( 24578 ) ;
}
/// <summary>
/// Returns a value from PackedDataReader unless both cells are visible. Otherwise the result
/// depends on Alignment2 and the larger of the column and row gaps, and an unrecognised alignment
/// throws InvalidOperationException.
/// </summary>
private int ComputeAlignedDistance ( int fromColumn , int fromRow , int toColumn , int toRow )
{
if ( IsCellVisible ( fromColumn , fromRow ) )
{
if ( IsCellVisible ( toColumn , toRow ) )
{
int dx = Math . Abs ( fromColumn - toColumn ) ;
int dy = Math . Abs ( fromRow - toRow ) ;
if ( Alignment2 == default ( Level ) || ( int ) Alignment2 == PackedDataReader . ReadInt32 ( 9460 ) )
{
if ( dx >= dy )
{
return ( dx + dy ) / PackedDataReader . ReadInt32 ( 9464 ) - PackedDataReader . ReadInt32 ( 9468 ) ;
}
return dy - PackedDataReader . ReadInt32 ( 9472 ) ;
}
if ( ( int ) Alignment2 == PackedDataReader . ReadInt32 ( 9476 ) )
{
if ( dy >= dx )
{
return ( dx + dy ) / PackedDataReader . ReadInt32 ( 9480 ) - PackedDataReader . ReadInt32 ( 9484 ) ;
}
return dx - PackedDataReader . ReadInt32 ( 9488 ) ;
}
if ( ( int ) Alignment2 == PackedDataReader . ReadInt32 ( 9492 ) )
{
return ( dx + dy ) / PackedDataReader . ReadInt32 ( 9496 ) - PackedDataReader . ReadInt32 ( 9500 ) ;
}
throw new InvalidOperationException ( PackedStringReader . ReadString ( 24509 ) ) ;
}
}
return PackedDataReader . ReadInt32 ( 9508 ) ;
}
/// <summary>
/// Scans a window that extends multiples of GridSpacing around the cell. It skips the cell itself
/// and invisible cells and keeps only cells nearer than GridSpacing. It returns early at the first
/// index whose stored string equals value, and otherwise returns the default read into found.
/// </summary>
private bool HasNearbyValue ( string value , int column , int row , Dictionary<int , string> valuesByIndex )
{
int minColumn = column - PackedDataReader . ReadInt32 ( 9512 ) * GridSpacing ;
int minRow = row - PackedDataReader . ReadInt32 ( 9516 ) * GridSpacing ;
int maxColumn = column + PackedDataReader . ReadInt32 ( 9520 ) * GridSpacing ;
int maxRow = row + PackedDataReader . ReadInt32 ( 9524 ) * GridSpacing ;
bool found = PackedDataReader . ReadInt32 ( 9528 ) != 0 ;
for ( int x = minColumn ; x <= maxColumn ; x += PackedDataReader . ReadInt32 ( 9544 ) )
{
for ( int y = minRow ; y <= maxRow ; y += PackedDataReader . ReadInt32 ( 9540 ) )
{
if ( IsCellVisible ( x , y ) )
{
if ( x != column || y != row )
{
if ( ComputeAlignedDistance ( column , row , x , y ) < GridSpacing )
{
if ( valuesByIndex . ContainsKey ( ComputeIndex ( x , y ) ) )
{
string other = valuesByIndex [ ComputeIndex ( x , y ) ] ;
if ( value == other )
{
return PackedDataReader . ReadInt32 ( 9536 ) != 0 ;
}
}
}
}
}
}
}
return found ;
}
}
}
