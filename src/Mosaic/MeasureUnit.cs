namespace Mosaic {
    
    
    /// <summary>
    /// An unset MeasureUnit defaults to Inches, whose value is zero.
    /// </summary>
    public enum MeasureUnit {
        
        Inches = 0,
        
        Centimeters = 1,
        
        Millimeters = 2,
        
        Pixels = 3,
    }
}
