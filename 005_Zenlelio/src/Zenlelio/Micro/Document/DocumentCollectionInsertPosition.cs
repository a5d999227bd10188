/*
 * Four positions with implicit values 0 to 3, so First is the default.
 */
namespace Zenlelio.Micro.Document;

public enum DocumentCollectionInsertPosition
{
	First,
	Last,
	BeforeActive,
	None,
}
