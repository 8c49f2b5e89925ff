/*
 * Declares two int-backed enums whose explicit values start at zero with no gaps. One names fixed
 * view orientations; the other names event kinds, with zero meaning none.
 */
namespace Interop.GarraTor {
    /// <summary>
    /// Values run 0 through 21 with no gaps, so a cast integer is a defined member only when it
    /// falls in that range.
    /// </summary>
    public enum EViewType {
        
        pjViewTop = 0,
        
        pjViewFront = 1,
        
        pjViewLeft = 2,
        
        pjViewRight = 3,
        
        pjViewBack = 4,
        
        pjViewBottom = 5,
        
        pjViewSWTop = 6,
        
        pjViewSETop = 7,
        
        pjViewNWTop = 8,
        
        pjViewNETop = 9,
        
        pjViewSWBottom = 10,
        
        pjViewSEBottom = 11,
        
        pjViewNWBottom = 12,
        
        pjViewNEBottom = 13,
        
        pjViewSW = 14,
        
        pjViewSE = 15,
        
        pjViewNW = 16,
        
        pjViewNE = 17,
        
        pjViewFrontTop = 18,
        
        pjViewLeftTop = 19,
        
        pjViewRightTop = 20,
        
        pjViewBackTop = 21,
    }
    
    public enum EventKind {
        
        /// <summary>
        /// eNoEvents is zero, so it is the default value of any uninitialized EventKind field.
        /// </summary>
        eNoEvents = 0,
        
        eOnPick = 1,
        
        eOnChildClosedClick = 2,
        
        eOnChildInfoClick = 3,
        
        eOnLandPick = 4,
    }
}
