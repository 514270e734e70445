/*
 * Stores a wish-list entry that refers to a coin type by id alone, with notes, target price,
 * priority and a UTC creation time.
 */
using System;

namespace AncientDesk.Core.Entities
{
    public class UserWishlist
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public Guid CoinTypeId { get; set; }

        public DateTime AddedAt { get; set; } = DateTime.UtcNow;

        public string? Notes { get; set; }

        public decimal? TargetPrice { get; set; }

        public int? Priority { get; set; }
    }
}
