/*
 * Lists the denominators a rational value can use: whole, one to nine decimal places, the X1E
 * series, halves down to 512ths, cabinet and undefined. Values follow position, so DenominatorNDP
 * has the value N.
 */
namespace BriroVio.Middleware.FieldTypes
{
    public enum Denominator
    {
        DenominatorWhole, 
        Denominator1DP, 
        Denominator2DP, 
        Denominator3DP, 
        Denominator4DP, 
        Denominator5DP, 
        Denominator6DP, 
        Denominator7DP, 
        Denominator8DP, 
        Denominator9DP, 
        DenominatorX1E1, 
        DenominatorX1E2, 
        DenominatorX1E3, 
        DenominatorX1E4, 
        DenominatorX1E5, 
        DenominatorX1E6, 
        DenominatorX1E7, 
        DenominatorX1E8, 
        DenominatorX1E9, 
        DenominatorHalf, 
        DenominatorQuarter, 
        Denominator8TH, 
        Denominator16TH, 
        Denominator32ND, 
        Denominator64TH, 
        Denominator128TH, 
        Denominator256TH, 
        Denominator512TH, 
        DenominatorCabinet, 
        DenominatorUndefined, 
        /// <summary>
        /// Count sentinel: 30, the number of members above it.
        /// </summary>
        NumberOfDenominators
    }
}
