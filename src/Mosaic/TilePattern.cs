/*
 * Computes the outline of one tile in a grid from its row, column, tile size, page size and shape,
 * and turns that outline into WPF geometry. GetVertices places the tile and BuildVertices traces
 * its corners. InsetVertices moves each corner along its angle bisector so every edge shifts by a
 * set distance. The Create…Geometry methods pick zero, one or two insets, then build a rounded
 * polygon through GeometryHelpers, or an ellipse for Circle. The instance side is a PageSettings
 * subclass whose dictionary methods add nothing beyond the base class.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
namespace Mosaic{
/// <summary>
/// Both constructors only forward to PageSettings; the string overload passes its path to the base
/// constructor.
/// </summary>
internal class TilePattern:PageSettings{public TilePattern(){}
public TilePattern(string path):base(path){}
/// <summary>
/// Axis-aligned bounds of the tile outline. For Circle this is the square, whose bounds also
/// frame the circle drawn for it.
/// </summary>
public static Rect GetBounds(double size,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
return GeometryHelpers.GetBoundingRect(GetVertices(size,width,height,rowCount,columnCount,row,column,shape));
}
/// <summary>
/// Each branch places the tile's first vertex, then adds half the gap between width and the
/// MosaicGenerator.GetGridWidth value (height and GetGridHeight for y), so every tile shifts by
/// one shared margin. A shape matching no branch keeps x and y at 0 and gets an empty list.
/// </summary>
public static ArrayList GetVertices(double size,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
double gridHeight=MosaicGenerator.GetGridHeight(rowCount,size,shape);
double gridWidth=MosaicGenerator.GetGridWidth(columnCount,size,shape);
double x=0;
double y=0;
if(shape==TileShape.Hexagon){
// Columns step 1.5·size and rows step √3/2·size, half a hexagon's height. With size 10, column 2
// and row 1 the start is (35, 8.66) before the margin.
x=size*(0.5+1.5*column)+(width-gridWidth)/2;
y=(Math.Sqrt(3)*row*size*0.5)+(height-gridHeight)/2;
}else if(shape==TileShape.RotatedHexagon){
// Columns step √3/2·size and rows step 1.5·size, the transposed layout of the Hexagon branch.
x=(0.5*column+0.5)*Math.Sqrt(3)*size+(width-gridWidth)/2;
y=(row*size*1.5)+(height-gridHeight)/2;
}else if(shape==TileShape.Circle){
// Same placement as Hexagon; BuildVertices then widens the square around this point.
x=size*(0.5+1.5*column)+(width-gridWidth)/2;
y=(Math.Sqrt(3)*row*size*0.5)+(height-gridHeight)/2;
}else if(shape==TileShape.Diamond){
// Columns step √2/2·size and rows step size/√2. Size 10 gives steps of about 7.07 on each axis.
x=(0.5*column+0.5)*Math.Sqrt(2)*size+(width-gridWidth)/2;
y=(row*size*(1/Math.Sqrt(2)))+(height-gridHeight)/2;
}else if(shape==TileShape.CircledHexagon){
throw new Exception("Needs implementation");
}
return BuildVertices(size,x,y,shape);
}
/// <summary>
/// x,y is the first vertex, not a centre. Each branch lists corners clockwise on screen, with y
/// growing downward.
/// </summary>
public static ArrayList BuildVertices(double size,double x,double y,TileShape shape){
ArrayList vertices=new ArrayList();
if(shape==TileShape.Hexagon){
// Flat-topped hexagon with side size, spanning x−0.5·size to x+1.5·size across and √3·size down.
System.Windows.Point topLeft=new System.Windows.Point(x,y);
System.Windows.Point topRight=new System.Windows.Point(x+size,y);
System.Windows.Point right=new System.Windows.Point(x+1.5*size,y+0.5*Math.Sqrt(3)*size);
System.Windows.Point bottomRight=new System.Windows.Point(x+size,y+Math.Sqrt(3)*size);
System.Windows.Point bottomLeft=new System.Windows.Point(x,y+Math.Sqrt(3)*size);
System.Windows.Point left=new System.Windows.Point(x-0.5*size,y+0.5*Math.Sqrt(3)*size);
vertices.Add(topLeft);
vertices.Add(topRight);
vertices.Add(right);
vertices.Add(bottomRight);
vertices.Add(bottomLeft);
vertices.Add(left);
}else if(shape==TileShape.RotatedHexagon){
// Pointed-top hexagon hanging from its top point: 2·size tall and √3·size wide, centred on x.
System.Windows.Point top=new System.Windows.Point(x,y);
System.Windows.Point upperRight=new System.Windows.Point(x+size*Math.Sqrt(3)*0.5,y+0.5*size);
System.Windows.Point lowerRight=new System.Windows.Point(x+size*Math.Sqrt(3)*0.5,y+1.5*size);
System.Windows.Point bottom=new System.Windows.Point(x,y+2*size);
System.Windows.Point lowerLeft=new System.Windows.Point(x-size*Math.Sqrt(3)*0.5,y+1.5*size);
System.Windows.Point upperLeft=new System.Windows.Point(x-size*Math.Sqrt(3)*0.5,y+0.5*size);
vertices.Add(top);
vertices.Add(upperRight);
vertices.Add(lowerRight);
vertices.Add(bottom);
vertices.Add(lowerLeft);
vertices.Add(upperLeft);
}else if(shape==TileShape.Circle){
// A square of side √3·size, moved left by (side − size)/2 so its centre and height match the
// six-point outline the Hexagon branch builds at the same x,y. Size 10 gives side 17.32, shifted
// 3.66.
double side=Math.Sqrt(3)*size;
x-=(side-size)/2;
System.Windows.Point topLeft=new System.Windows.Point(x,y);
System.Windows.Point topRight=new System.Windows.Point(x+side,y);
System.Windows.Point bottomRight=new System.Windows.Point(x+side,y+side);
System.Windows.Point bottomLeft=new System.Windows.Point(x,y+side);
vertices.Add(topLeft);
vertices.Add(topRight);
vertices.Add(bottomRight);
vertices.Add(bottomLeft);
}else if(shape==TileShape.Diamond){
// A square of side size turned 45°, hanging from its top point. Both diagonals are √2·size, about
// 14.14 for size 10.
System.Windows.Point top=new System.Windows.Point(x,y);
System.Windows.Point right=new System.Windows.Point(x+size*Math.Sqrt(2)*0.5,y+size*Math.Sqrt(2)*0.5);
System.Windows.Point bottom=new System.Windows.Point(x,y+size*Math.Sqrt(2));
System.Windows.Point left=new System.Windows.Point(x-size*Math.Sqrt(2)*0.5,y+size*Math.Sqrt(2)*0.5);
vertices.Add(top);
vertices.Add(right);
vertices.Add(bottom);
vertices.Add(left);
}else if(shape==TileShape.CircledHexagon){
throw new Exception("Needs implementation");
}
return vertices;
}
/// <summary>
/// One pass of InsetVertices; a positive offset moves the corners inward on these convex outlines
/// and a negative one moves them outward.
/// </summary>
public static ArrayList GetOffsetVertices(double offset,double size,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
ArrayList vertices=GetVertices(size,width,height,rowCount,columnCount,row,column,shape);
return InsetVertices(offset,vertices);
}
/// <summary>
/// Two passes in order. The corner angles stay the same, so the outline matches a single inset by
/// their sum; the split matters only for the corner radius in CreateShapeGeometry.
/// </summary>
public static ArrayList GetInsetVertices(double firstInset,double secondInset,double size,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
ArrayList vertices=GetVertices(size,width,height,rowCount,columnCount,row,column,shape);
return InsetVertices(secondInset,InsetVertices(firstInset,vertices));
}
/// <summary>
/// Works on any closed outline of three or more corners. Neighbours wrap with modulo, so the first
/// and last vertices see each other, and an empty list returns an empty list.
/// </summary>
public static ArrayList InsetVertices(double distance,ArrayList vertices){
ArrayList insetVertices=new ArrayList();
for(int i=0;i<vertices.Count;i++){
System.Windows.Point previous=(System.Windows.Point)vertices[(i-1+vertices.Count)%vertices.Count];
System.Windows.Point current=(System.Windows.Point)vertices[i%vertices.Count];
System.Windows.Point next=(System.Windows.Point)vertices[(i+1)%vertices.Count];
double previousLength=GeometryHelpers.Distance(previous,current);
double nextLength=GeometryHelpers.Distance(current,next);
double spanLength=GeometryHelpers.Distance(previous,next);
// Interior angle at the current corner from the law of cosines on its two edges and the chord
// between its neighbours, then halved.
double halfAngle=Math.Acos(((previousLength*previousLength)+(nextLength*nextLength)-(spanLength*spanLength))/(2*previousLength*nextLength))/2;
double directionX=(previous.X-current.X)/previousLength;
double directionY=(previous.Y-current.Y)/previousLength;
double nextDirectionX=(next.X-current.X)/nextLength;
double nextDirectionY=(next.Y-current.Y)/nextLength;
// Adding the two unit vectors toward the neighbours gives the bisector direction, which points
// into a convex outline.
directionX+=nextDirectionX;
directionY+=nextDirectionY;
double directionLength=Math.Sqrt((directionX*directionX)+(directionY*directionY));
// Moving distance/sin(halfAngle) along the bisector shifts both adjacent edges by exactly
// distance. A 90° corner with distance 2 moves 2.83, which is 2 on each axis; a 120° hexagon
// corner moves 2.31.
directionX=directionX/directionLength*(distance/Math.Sin(halfAngle));
directionY=directionY/directionLength*(distance/Math.Sin(halfAngle));
insetVertices.Add(new System.Windows.Point(current.X+directionX,current.Y+directionY));
}
return insetVertices;
}
public static Geometry CreateShapeGeometry(double firstInset,double secondInset,double size,double cornerRadius,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
ArrayList vertices=GetInsetVertices(firstInset,secondInset,size,width,height,rowCount,columnCount,row,column,shape);
// Circle is drawn as the ellipse filling the inset square's bounds, which is a circle, so the
// corner radius does not apply.
if(shape==TileShape.Circle){
return new EllipseGeometry(GeometryHelpers.GetBoundingRect(vertices));
}
// Only the second inset shrinks the rounding, so radius 5 with second inset 2 draws corners of
// radius 3.
return GeometryHelpers.CreatePolygonGeometry(vertices,cornerRadius-secondInset);
}
/// <summary>
/// Applies a single offset and keeps the full corner radius, unlike CreateShapeGeometry.
/// </summary>
public static Geometry CreateOffsetGeometry(double offset,double size,double cornerRadius,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
ArrayList vertices=GetOffsetVertices(offset,size,width,height,rowCount,columnCount,row,column,shape);
if(shape==TileShape.Circle){
return new EllipseGeometry(GeometryHelpers.GetBoundingRect(vertices));
}
return GeometryHelpers.CreatePolygonGeometry(vertices,cornerRadius);
}
/// <summary>
/// The un-inset outline with radius 0, giving sharp corners; Circle still becomes an ellipse in its
/// square's bounds.
/// </summary>
public static Geometry CreateGeometry(double size,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
ArrayList vertices=GetVertices(size,width,height,rowCount,columnCount,row,column,shape);
if(shape==TileShape.Circle){
return new EllipseGeometry(GeometryHelpers.GetBoundingRect(vertices));
}
return GeometryHelpers.CreatePolygonGeometry(vertices,0);
}
/// <summary>
/// Bounds of the same twice-inset outline CreateShapeGeometry draws, before any corner rounding.
/// </summary>
public static Rect GetInsetBounds(double firstInset,double secondInset,double size,double width,double height,int rowCount,int columnCount,int row,int column,TileShape shape){
ArrayList vertices=GetInsetVertices(firstInset,secondInset,size,width,height,rowCount,columnCount,row,column,shape);
return GeometryHelpers.GetBoundingRect(vertices);
}
/// <summary>
/// Adds no keys of its own and returns the dictionary it was given.
/// </summary>
public override Dictionary<object,object> WriteToDictionary(Dictionary<object,object> dictionary){
base.WriteToDictionary(dictionary);
return dictionary;
}
/// <summary>
/// Reads nothing beyond what PageSettings reads.
/// </summary>
public override void ReadFromDictionary(Dictionary<object,object> dictionary){
base.ReadFromDictionary(dictionary);
}
}
}
