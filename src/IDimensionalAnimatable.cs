/*
 * Reports total and animatable dimension counts, the animatable indexes, and a description for
 * each dimension.
 */
using System.Collections.Generic;

public interface IDimensionalAnimatable
{
    int GetNumberOfTotalDimensions();
    int GetNumberOfAnimatableDimensions();
    List<int> GetAnimatableDimensionIndexes();
    string GetDimensionDescription(int dimension);
}
