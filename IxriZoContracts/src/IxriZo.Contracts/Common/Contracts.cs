/*
 * Wraps one page of items with its page position and the overall total count.
 */
namespace IxriZo.Contracts.Common;

public record PagedResponse<T>(IReadOnlyList<T> Items, int Page, int PageSize, int TotalCount);
