using System;

namespace Seguranca
{
    /// <summary>
    /// Marks a property of a cGeradorSql class for InsertObj/UpdateObj: IsPk is the table's
    /// identity key, IsFk a foreign key that is left out (NULL) while it is 0.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AtributoAttribute : Attribute
    {
        public bool IsPk { get; set; }
        public bool IsFk { get; set; }
    }
}
