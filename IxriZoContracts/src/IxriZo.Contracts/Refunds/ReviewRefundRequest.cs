/*
 * Carries a status and notes as plain strings, with no validation in the record.
 */
namespace IxriZo.Contracts.Refunds;

public record ReviewRefundRequest(string Status, string Notes);
