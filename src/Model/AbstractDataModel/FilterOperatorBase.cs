/*
 * Base of the operators in And.FilterOperators, where XmlSerializer is told only of Or.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public abstract class FilterOperatorBase
    {
    }
}
