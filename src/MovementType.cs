/*
 * Chooses whether ReaderSnake orders wells column by column or row by row.
 */
namespace Brimerel.MIP.Reader.Domain
{
    public enum MovementType
    {
        Row,
        Column
    }
}
