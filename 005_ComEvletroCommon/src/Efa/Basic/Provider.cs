/*
 * Wraps a single name string, given at construction and settable afterward.
 */
namespace Com.Evletro.Common.Efa.Basic
{
    public class Provider
    {
        public string Name { get; set; }
        public Provider(string name)
        {
            this.Name = name;
        }
    }
}
