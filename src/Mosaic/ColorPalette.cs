/*
 * Holds one colour record as doubles: an alpha, a main red/green/blue triple, four numbered
 * triples and nine ramp triples. Luminance and the distance methods multiply channels by 256
 * before comparing, which puts values given on a 0–1 scale onto a byte-like range. DistanceTo and
 * ComponentDistances both go through the static WeightedDistance: the first compares only the main
 * triple, the second compares all fourteen triples. Permuted returns a new record with some
 * triples exchanged. ToDictionary and FromDictionary convert to and from short string keys, so a
 * record can round-trip through them.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime;
using System.Windows.Controls;
using Microsoft.Win32;
namespace Mosaic{
/// <summary>
/// Fields are public and uninitialised, so a record made with the parameterless constructor starts
/// with every value at 0, Alpha included. FromDictionary is the path that defaults Alpha to 1.
/// </summary>
internal class ColorPalette{public double Alpha;
public double Red;
public double Green;
public double Blue;
/// <summary>
/// Four numbered colour triples, 0 to 3, each stored as separate red, green and blue doubles.
/// Permuted exchanges 0 with 1 and 2 with 3.
/// </summary>
public double Red0;
public double Green0;
public double Blue0;
public double Red1;
public double Green1;
public double Blue1;
public double Red2;
public double Green2;
public double Blue2;
public double Red3;
public double Green3;
public double Blue3;
/// <summary>
/// Nine ramp triples, 0 to 8. Permuted treats them as three runs of three (0–2, 3–5, 6–8), swapping
/// the first and last of each run and leaving the middle one in place.
/// </summary>
public double Ramp0Red;
public double Ramp0Green;
public double Ramp0Blue;
public double Ramp1Red;
public double Ramp1Green;
public double Ramp1Blue;
public double Ramp2Red;
public double Ramp2Green;
public double Ramp2Blue;
public double Ramp3Red;
public double Ramp3Green;
public double Ramp3Blue;
public double Ramp4Red;
public double Ramp4Green;
public double Ramp4Blue;
public double Ramp5Red;
public double Ramp5Green;
public double Ramp5Blue;
public double Ramp6Red;
public double Ramp6Green;
public double Ramp6Blue;
public double Ramp7Red;
public double Ramp7Green;
public double Ramp7Blue;
public double Ramp8Red;
public double Ramp8Green;
public double Ramp8Blue;
public ColorPalette(){}
/// <summary>
/// Uses only the main triple, with weights 0.3, 0.59 and 0.11. These sum to 1, so a grey (g,g,g)
/// returns g and pure red (1,0,0) returns 0.3.
/// </summary>
public double Luminance(){
return 0.3*Red+0.59*Green+0.11*Blue;
}
/// <summary>
/// Plain straight-line distance between the main triples after scaling by 256, with no channel
/// weighting. For example, (1,0,0) against (0,0,0) gives 256.
/// </summary>
public double EuclideanDistance(ColorPalette other){
double deltaRed=256*(Red-other.Red);
double deltaGreen=256*(Green-other.Green);
double deltaBlue=256*(Blue-other.Blue);
return Math.Sqrt(deltaRed*deltaRed+deltaGreen*deltaGreen+deltaBlue*deltaBlue);
}
/// <summary>
/// Returns fourteen weighted distances in a fixed order: index 0 is the main triple, 1–4 are the
/// numbered triples 0–3, and 5–13 are ramps 0–8. Alpha is not compared, and callers rely on this
/// index order.
/// </summary>
public double[] ComponentDistances(ColorPalette other){
return new double[]{WeightedDistance(Red,Green,Blue,other.Red,other.Green,other.Blue),WeightedDistance(Red0,Green0,Blue0,other.Red0,other.Green0,other.Blue0),WeightedDistance(Red1,Green1,Blue1,other.Red1,other.Green1,other.Blue1),WeightedDistance(Red2,Green2,Blue2,other.Red2,other.Green2,other.Blue2),WeightedDistance(Red3,Green3,Blue3,other.Red3,other.Green3,other.Blue3),WeightedDistance(Ramp0Red,Ramp0Green,Ramp0Blue,other.Ramp0Red,other.Ramp0Green,other.Ramp0Blue),WeightedDistance(Ramp1Red,Ramp1Green,Ramp1Blue,other.Ramp1Red,other.Ramp1Green,other.Ramp1Blue),WeightedDistance(Ramp2Red,Ramp2Green,Ramp2Blue,other.Ramp2Red,other.Ramp2Green,other.Ramp2Blue),WeightedDistance(Ramp3Red,Ramp3Green,Ramp3Blue,other.Ramp3Red,other.Ramp3Green,other.Ramp3Blue),WeightedDistance(Ramp4Red,Ramp4Green,Ramp4Blue,other.Ramp4Red,other.Ramp4Green,other.Ramp4Blue),WeightedDistance(Ramp5Red,Ramp5Green,Ramp5Blue,other.Ramp5Red,other.Ramp5Green,other.Ramp5Blue),WeightedDistance(Ramp6Red,Ramp6Green,Ramp6Blue,other.Ramp6Red,other.Ramp6Green,other.Ramp6Blue),WeightedDistance(Ramp7Red,Ramp7Green,Ramp7Blue,other.Ramp7Red,other.Ramp7Green,other.Ramp7Blue),WeightedDistance(Ramp8Red,Ramp8Green,Ramp8Blue,other.Ramp8Red,other.Ramp8Green,other.Ramp8Blue)};
}
/// <summary>
/// Compares only the main triple, so two records differing solely in alpha, numbered or ramp
/// colours give 0.
/// </summary>
public double DistanceTo(ColorPalette other){
return WeightedDistance(Red,Green,Blue,other.Red,other.Green,other.Blue);
}
/// <summary>
/// Weights each squared channel difference: red by 2 plus the mean red over 256, green by a fixed
/// 4, and blue by 2 plus (255 minus mean red) over 256. So red counts more and blue less as the
/// pair gets redder. Example: (1,0,0) against (0.5,0,0) gives meanRed 192, deltaRed 128, red weight
/// 2.75, and sqrt(2.75·16384) ≈ 212.26.
/// </summary>
public static double WeightedDistance(double red1,double green1,double blue1,double red2,double green2,double blue2){
double meanRed=256*(red1+red2)*0.5;
double deltaRed=256*(red1-red2);
double deltaGreen=256*(green1-green2);
double deltaBlue=256*(blue1-blue2);
return Math.Sqrt((2+meanRed/256)*deltaRed*deltaRed+4*deltaGreen*deltaGreen+(2+(255-meanRed)/256)*deltaBlue*deltaBlue);
}
/// <summary>
/// Copies Alpha and the main triple unchanged and swaps the other triples pairwise. Every move is
/// an exchange, so calling Permuted twice gives back the original values. The receiver is not
/// modified.
/// </summary>
public ColorPalette Permuted(){
ColorPalette result=new ColorPalette();
result.Alpha=Alpha;
result.Red=Red;
result.Green=Green;
result.Blue=Blue;
result.Red0=Red1;
result.Green0=Green1;
result.Blue0=Blue1;
result.Red1=Red0;
result.Green1=Green0;
result.Blue1=Blue0;
result.Red2=Red3;
result.Green2=Green3;
result.Blue2=Blue3;
result.Red3=Red2;
result.Green3=Green2;
result.Blue3=Blue2;
result.Ramp0Red=Ramp2Red;
result.Ramp0Green=Ramp2Green;
result.Ramp0Blue=Ramp2Blue;
result.Ramp1Red=Ramp1Red;
result.Ramp1Green=Ramp1Green;
result.Ramp1Blue=Ramp1Blue;
result.Ramp2Red=Ramp0Red;
result.Ramp2Green=Ramp0Green;
result.Ramp2Blue=Ramp0Blue;
result.Ramp3Red=Ramp5Red;
result.Ramp3Green=Ramp5Green;
result.Ramp3Blue=Ramp5Blue;
result.Ramp4Red=Ramp4Red;
result.Ramp4Green=Ramp4Green;
result.Ramp4Blue=Ramp4Blue;
result.Ramp5Red=Ramp3Red;
result.Ramp5Green=Ramp3Green;
result.Ramp5Blue=Ramp3Blue;
result.Ramp6Red=Ramp8Red;
result.Ramp6Green=Ramp8Green;
result.Ramp6Blue=Ramp8Blue;
result.Ramp7Red=Ramp7Red;
result.Ramp7Green=Ramp7Green;
result.Ramp7Blue=Ramp7Blue;
result.Ramp8Red=Ramp6Red;
result.Ramp8Green=Ramp6Green;
result.Ramp8Blue=Ramp6Blue;
return result;
}
/// <summary>
/// Writes 43 entries, each a boxed double under a short string key: a, r/g/b, r0–b3 and ra0–ba8.
/// FromDictionary reads these same keys, so both lists must change together.
/// </summary>
public Dictionary<object,object> ToDictionary(){
Dictionary<object,object> dictionary=new Dictionary<object,object>();
dictionary.Add("a",Alpha);
dictionary.Add("r",Red);
dictionary.Add("g",Green);
dictionary.Add("b",Blue);
dictionary.Add("r0",Red0);
dictionary.Add("g0",Green0);
dictionary.Add("b0",Blue0);
dictionary.Add("r1",Red1);
dictionary.Add("g1",Green1);
dictionary.Add("b1",Blue1);
dictionary.Add("r2",Red2);
dictionary.Add("g2",Green2);
dictionary.Add("b2",Blue2);
dictionary.Add("r3",Red3);
dictionary.Add("g3",Green3);
dictionary.Add("b3",Blue3);
dictionary.Add("ra0",Ramp0Red);
dictionary.Add("ga0",Ramp0Green);
dictionary.Add("ba0",Ramp0Blue);
dictionary.Add("ra1",Ramp1Red);
dictionary.Add("ga1",Ramp1Green);
dictionary.Add("ba1",Ramp1Blue);
dictionary.Add("ra2",Ramp2Red);
dictionary.Add("ga2",Ramp2Green);
dictionary.Add("ba2",Ramp2Blue);
dictionary.Add("ra3",Ramp3Red);
dictionary.Add("ga3",Ramp3Green);
dictionary.Add("ba3",Ramp3Blue);
dictionary.Add("ra4",Ramp4Red);
dictionary.Add("ga4",Ramp4Green);
dictionary.Add("ba4",Ramp4Blue);
dictionary.Add("ra5",Ramp5Red);
dictionary.Add("ga5",Ramp5Green);
dictionary.Add("ba5",Ramp5Blue);
dictionary.Add("ra6",Ramp6Red);
dictionary.Add("ga6",Ramp6Green);
dictionary.Add("ba6",Ramp6Blue);
dictionary.Add("ra7",Ramp7Red);
dictionary.Add("ga7",Ramp7Green);
dictionary.Add("ba7",Ramp7Blue);
dictionary.Add("ra8",Ramp8Red);
dictionary.Add("ga8",Ramp8Green);
dictionary.Add("ba8",Ramp8Blue);
return dictionary;
}
public static ColorPalette FromDictionary(Dictionary<object,object> dictionary){
ColorPalette result=new ColorPalette();
// Alpha is the one optional key, and a missing "a" becomes 1 rather than 0.
if(dictionary.ContainsKey("a")){
result.Alpha=Convert.ToDouble(dictionary["a"]);
}else{
result.Alpha=1;
}
// Every other key is required; a missing one throws KeyNotFoundException from the indexer before
// any record is returned.
result.Red=Convert.ToDouble(dictionary["r"]);
result.Green=Convert.ToDouble(dictionary["g"]);
result.Blue=Convert.ToDouble(dictionary["b"]);
result.Red0=Convert.ToDouble(dictionary["r0"]);
result.Green0=Convert.ToDouble(dictionary["g0"]);
result.Blue0=Convert.ToDouble(dictionary["b0"]);
result.Red1=Convert.ToDouble(dictionary["r1"]);
result.Green1=Convert.ToDouble(dictionary["g1"]);
result.Blue1=Convert.ToDouble(dictionary["b1"]);
result.Red2=Convert.ToDouble(dictionary["r2"]);
result.Green2=Convert.ToDouble(dictionary["g2"]);
result.Blue2=Convert.ToDouble(dictionary["b2"]);
result.Red3=Convert.ToDouble(dictionary["r3"]);
result.Green3=Convert.ToDouble(dictionary["g3"]);
result.Blue3=Convert.ToDouble(dictionary["b3"]);
result.Ramp0Red=Convert.ToDouble(dictionary["ra0"]);
result.Ramp0Green=Convert.ToDouble(dictionary["ga0"]);
result.Ramp0Blue=Convert.ToDouble(dictionary["ba0"]);
result.Ramp1Red=Convert.ToDouble(dictionary["ra1"]);
result.Ramp1Green=Convert.ToDouble(dictionary["ga1"]);
result.Ramp1Blue=Convert.ToDouble(dictionary["ba1"]);
result.Ramp2Red=Convert.ToDouble(dictionary["ra2"]);
result.Ramp2Green=Convert.ToDouble(dictionary["ga2"]);
result.Ramp2Blue=Convert.ToDouble(dictionary["ba2"]);
result.Ramp3Red=Convert.ToDouble(dictionary["ra3"]);
result.Ramp3Green=Convert.ToDouble(dictionary["ga3"]);
result.Ramp3Blue=Convert.ToDouble(dictionary["ba3"]);
result.Ramp4Red=Convert.ToDouble(dictionary["ra4"]);
result.Ramp4Green=Convert.ToDouble(dictionary["ga4"]);
result.Ramp4Blue=Convert.ToDouble(dictionary["ba4"]);
result.Ramp5Red=Convert.ToDouble(dictionary["ra5"]);
result.Ramp5Green=Convert.ToDouble(dictionary["ga5"]);
result.Ramp5Blue=Convert.ToDouble(dictionary["ba5"]);
result.Ramp6Red=Convert.ToDouble(dictionary["ra6"]);
result.Ramp6Green=Convert.ToDouble(dictionary["ga6"]);
result.Ramp6Blue=Convert.ToDouble(dictionary["ba6"]);
result.Ramp7Red=Convert.ToDouble(dictionary["ra7"]);
result.Ramp7Green=Convert.ToDouble(dictionary["ga7"]);
result.Ramp7Blue=Convert.ToDouble(dictionary["ba7"]);
result.Ramp8Red=Convert.ToDouble(dictionary["ra8"]);
result.Ramp8Green=Convert.ToDouble(dictionary["ga8"]);
result.Ramp8Blue=Convert.ToDouble(dictionary["ba8"]);
return result;
}
}
}
