public class NewItemOwnInstance
{
}
