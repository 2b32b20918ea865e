namespace Shared.Enums;

public enum OrderStatus
{
    Pending,
    NoPayment,
    Paid,
    Cancelled,
    Rejected,
    Monitoring,
    Failed,
}
