/*
 * Supplies the product configuration through a single Get call.
 */
namespace AncientDesk.Core.Product;

public interface IProductConfigProvider
{
    ProductConfig Get();
}
