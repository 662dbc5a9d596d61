// Stand-in for Decal's file filter (namespace Decal.Filters), not Decal itself: a spell table that holds the
// spells the host was given.
using System.Collections.Generic;

namespace Decal.Filters
{
    public class Spell
    {
        public int Id { get; set; }
        public int IconId { get; set; }
        public string Name { get; set; }
    }

    public class SpellTable
    {
        private readonly Dictionary<int, Spell> spells = new Dictionary<int, Spell>();

        public Spell GetById(int id)
        {
            Spell found;
            return spells.TryGetValue(id, out found) ? found : null;
        }

        public void Add(Spell spell)
        {
            spells[spell.Id] = spell;
        }
    }

    public class FileService
    {
        public FileService()
        {
            SpellTable = new SpellTable();
        }

        public SpellTable SpellTable { get; private set; }
    }
}
