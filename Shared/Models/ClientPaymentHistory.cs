namespace Shared.Models;

public class ClientPaymentHistory
{
}
