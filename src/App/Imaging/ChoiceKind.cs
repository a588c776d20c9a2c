namespace App.Imaging {
    
    
    /// <summary>
    /// An unset ChoiceKind defaults to First, whose value is zero.
    /// </summary>
    public enum ChoiceKind {
        
        First = 0,
        
        Second = 1,
        
        Third = 2,
        
        Fourth = 3,
    }
}
