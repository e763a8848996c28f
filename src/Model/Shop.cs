/*
 * Holds only the message name used for receipt validation requests.
 */
using ServiceMessages;
using Lanes;

namespace Model
{
	public class Shop
	{
		public const string VALIDATE_RECEIPT = "ShopValidateReceipt";
	}
}
