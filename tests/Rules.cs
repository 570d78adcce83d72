/*
 * xUnit facts that check the game's rules directly: animation stepping and clamping, bat stat
 * bounds, score capping and saving, block fields and their collision lookup, wall nodes and items.
 * Many facts share static state (blockObj.remaining, itemObj.onscreen, displayObj.scoreObj.target
 * and AppMain's bat, display, menu and items), so each one sets the values it reads just before
 * reading them. Facts that need AppMain's objects first assert Session.Printed is not null. Facts
 * that need saved files call Clean, drive the game with Play and timed taps, and then read the
 * files back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;
using static ralvevan.tests.Game;

namespace ralvevan.tests {

	// the rules that the jobs rest on
	public class Rules {
		/// <summary>
		/// One static buffer of 5000 vertices, with a float3 and a float4 element each, serves
		/// every constructor and draw call below that needs one.
		/// </summary>
		static readonly VertexBuffer buffer = new VertexBuffer(5000, VertexFormat.Float3, VertexFormat.Float4);

		[Fact]
		public void ACyclicAnimationGoesTheShortWayRoundAndWraps() {
			animate a = new animate(0.1f, 0.1f, 0.05f, 2 * FMath.PI, 0f, 2 * FMath.PI);
			// With a range of 0 to 2π, a target of -0.1 is wrapped up to 2π − 0.1 instead of being
			// held at the minimum.
			a.setTarget(-0.1f);
			Assert.Equal(2 * FMath.PI - 0.1f, a.target, 4);
			// Staying within 0.2 of the seam on every step proves the value crosses 0 and
			// reappears near 2π rather than sweeping the long way through π.
			for (int i = 0; i < 10; i++) {
				a.doStep();
				Assert.True(a.val < 0.2f || a.val > 2 * FMath.PI - 0.2f);
			}
			Assert.Equal(a.target, a.val);
		}

		[Fact]
		public void ALinearAnimationIsHeldBetweenItsMinAndMax() {
			animate a = new animate(0.5f, 0.5f, 0.3f, -1f, 0f, 1f);
			a.setTarget(3f);
			Assert.Equal(1f, a.target);
			a.setTarget(-2f);
			Assert.Equal(0f, a.target);
			// From 0.5 towards 0, one step of 0.3 lands on 0.2. The next step would reach -0.1, so
			// it stops on 0, and a third call returns false once the target is held.
			a.doStep();
			Assert.Equal(0.2f, a.val, 4);
			a.doStep();
			Assert.Equal(0f, a.val);
			Assert.False(a.doStep());
			// with no minimum only the maximum holds
			animate b = new animate(0f, 0f, 1f, -1f, -1f, 5f);
			b.setTarget(9f);
			Assert.Equal(5f, b.target);
			b.setTarget(-9f);
			Assert.Equal(-9f, b.target);
		}

		[Fact]
		public void ABatStatStaysBetweenItsMinimumAndTen() {
			// The constructor cuts 12 down to 10. setStat(3, 5) comes out at 5, the minimum.
			batObj.status s = new batObj.status(12);
			Assert.Equal(10, s.stat);
			s.setStat(3, 5);
			Assert.Equal(5, s.stat);
			// increase returns false when the rise is cut at 10, and true in the two later calls,
			// including the fall of 20 that is held at 5.
			Assert.False(s.increase(6));
			Assert.Equal(10, s.stat);
			Assert.True(s.increase(-20));
			Assert.Equal(5, s.stat);
			Assert.True(s.increase(2));
		}

		[Fact]
		public void ABatResetByTheMenusTargetsTheRightOfTheDisc() {
			Assert.NotNull(Session.Printed);	// AppMain.bat, as the game sets it up
			// as a tap on a difficulty or a change of speed does: the target outline stands at the bat's distance
			AppMain.bat.reset(AppMain.shapes);
			// The target outline's position is tarPos scaled by the distance target. Its X
			// equalling that distance with Y at 0 puts it on the positive X axis.
			Vector2 target = AppMain.bat.tarPos * AppMain.bat.distance.target;
			Assert.Equal(AppMain.bat.distance.target, target.X, 3);
			Assert.Equal(0f, target.Y, 3);
		}

		[Fact]
		public void TheReservesKeepABallOfEachColourAndTheMinimumsResetWhenTooFewAreLeft() {
			// Hard allows base stats that add up to six: the fourth + is refused
			Clean();
			new Stats().Write();
			// The first tap is on Anywhere, then Hard twice and four power-up taps, then Hard
			// again, then a quit at 50. The minimums end as 4, 1 and 1, which add up to six, so
			// only three of the four taps took.
			Play(Tap(2, Anywhere), Tap(10, Hard), Tap(20, Hard), Tap(30, PowerUp), Tap(32, PowerUp), Tap(34, PowerUp), Tap(36, PowerUp),
				Tap(40, Hard), Quit(50));
			Save save = Save.Read();
			Assert.Equal(new[] { 4, 1, 1 }, save.Min);
			Assert.Equal(new[] { 1, 1, 1 }, save.Reserve);

			// base stats that would leave fewer than three balls are dropped
			Clean();
			// With these base stats the save comes back with every minimum at 0 and three balls of
			// each colour in reserve.
			new Stats { Base = new[] { new[] { 4, 4, 4 }, new[] { 2, 2, 2 }, new[] { 4, 4, 4 } } }.Write();
			Play(Tap(2, Anywhere), Tap(10, Hard), Tap(20, Hard), Tap(30, Hard), Quit(40));
			save = Save.Read();
			Assert.Equal(new[] { 0, 0, 0 }, save.Min);
			Assert.Equal(new[] { 3, 3, 3 }, save.Reserve);
		}

		[Fact]
		public void ScoresAreCappedAtTheMaximumOnOverflowAndByTheTarget() {
			// Eighteen nines is the ceiling safeAdd uses when no third argument is given.
			const long max = 999999999999999999;
			Assert.Equal(5, displayObj.scoreObj.safeAdd(2, 3));
			Assert.Equal(max, displayObj.scoreObj.safeAdd(max - 10, 100));
			// Adding 10 to long.MaxValue − 1 would overflow. The result is pinned to the ceiling
			// passed in, not wrapped negative.
			Assert.Equal(long.MaxValue, displayObj.scoreObj.safeAdd(long.MaxValue - 1, 10, long.MaxValue));
			Assert.Equal(10, displayObj.scoreObj.safeAdd(5, 6, 10));
			// cappedAdd limits the sum by the static target, scaled down by a third argument when
			// one is given. A target of 1000 with 10 gives a cap of 100, so 20 + 50 stays at 70.
			displayObj.scoreObj.target = 1000;
			Assert.Equal(1000, displayObj.scoreObj.cappedAdd(0, 5000));
			Assert.Equal(100, displayObj.scoreObj.cappedAdd(0, 5000, 10));
			Assert.Equal(70, displayObj.scoreObj.cappedAdd(20, 50, 10));
			displayObj.scoreObj.target = 5;
			// A target of 5 with 10 still yields a cap of 1, not 0.
			Assert.Equal(1, displayObj.scoreObj.cappedAdd(0, 5000, 10));
		}

		[Fact]
		public void AFlyingScoreDrawsNoMoreDigitsThanAreLeftForIt() {
			Assert.NotNull(Session.Printed);	// AppMain.display, as the game sets it up
			displayObj.scoreObj score = AppMain.display.score;
			// A thousand moves let earlier flying scores finish before the one under test is
			// added.
			for (int i = 0; i < 1000; i++)
				score.move();
			score.addScore(25, 0, 0, new Vector2(100, 100));
			// while the question marks are shown no digit is left for it
			Assert.Equal(0, score.printFlScores(0, 0, buffer));
			Assert.Equal(1, score.printFlScores(0, 1, buffer));
			// The score 25 has two digits: with five left it draws two, and with one left it draws
			// only one.
			Assert.Equal(2, score.printFlScores(0, 5, buffer));
		}

		[Fact]
		public void ABallThatChangesColourOnTheBatScoresInTheGameButNotInTheMenusDemo() {
			Assert.NotNull(Session.Printed);	// AppMain.bat and AppMain.display, as the game sets them up
			foreach (int menu in new[] { 1, 0 }) {
				// Pending moves are drained so that only this bat hit changes the target.
				for (int i = 0; i < 1000; i++)
					AppMain.display.score.move();
				Array.Clear(AppMain.bat.collected);
				displayObj.scoreObj.target = 500;
				ballObj balls = new ballObj(0, 1, buffer);
				balls.ball[0].score = 1000;
				balls.ball[0].wallAndBatHit = 15;
				AppMain.menu = menu;
				// The ball carries a score of 1000 and a count of 15 into the hit. With menu 0 the
				// target rises from 500 to 600, and with menu 1 it stays at 500.
				balls.batHit(balls.ball[0], 0, buffer);
				for (int i = 0; i < 1000; i++)
					AppMain.display.score.move();
				// in the menu the target is the high score shown
				Assert.Equal(menu == 0 ? 600 : 500, displayObj.scoreObj.target);
			}
		}

		[Fact]
		public void HighScoreSavesTakeTurnsAndTheirCounterRollsOverPast200() {
			Clean();
			Hiscores.Write(1, 2, 3);
			// The second check file starts as a single zero byte before the score object is built.
			File.WriteAllBytes(Path.Combine(Documents, "hicheck2"), new byte[] { 0 });
			new displayObj.scoreObj(1);
			for (int i = 0; i < 199; i++)
				displayObj.scoreObj.save();
			// After 199 saves the files read 199 and 200. The next save writes 1 to the first and
			// 0 to the second, and the one after writes 2 to the second, so the saves alternate
			// and the counter restarts past 200.
			Assert.Equal(199, Check("hicheck1"));
			Assert.Equal(200, Check("hicheck2"));
			displayObj.scoreObj.save();
			Assert.Equal(1, Check("hicheck1"));
			Assert.Equal(0, Check("hicheck2"));
			displayObj.scoreObj.save();
			Assert.Equal(2, Check("hicheck2"));
			// The three scores come back unchanged after 201 saves.
			Assert.Equal(new long[] { 1, 2, 3 }, Hiscores.Read());
		}

		[Fact]
		public void AFieldHoldsRowsSquaredTimesSixBlocksAndCountsThoseLeft() {
			for (int shape = 0; shape < 12; shape++) {
				blockObj b = new blockObj(0, 5, 0.6f, 0.2f, shape, -1, -1, 2, buffer);
				// Five rings give 5 × 5 × 6 = 150 blocks, whatever the shape.
				Assert.Equal(150, b.length);
				// remaining is static and recounted on each construction, so it must match the
				// collidable blocks of the field just built.
				Assert.Equal(b.block.Count(x => x.collidable), blockObj.remaining);
				Assert.InRange(blockObj.remaining, 1, 149);
			}
			// Three rings with 1f as the third argument leave no block standing.
			new blockObj(0, 3, 1f, 0f, 0, -1, -1, 2, buffer);
			Assert.Equal(0, blockObj.remaining);
		}

		[Fact]
		public void AHollowFieldMutesOnlyTheInnerRowsOfItsHollowHalf() {
			// shape 7: the hollow half's pieces 3 to 5 keep their outer 3 rows; the 2 inside them take its whole mute
			blockObj b = new blockObj(0, 5, 0.6f, 0f, 7, 3, 0, 2, buffer);
			// Ring r starts after r × r × 6 blocks and has six pieces of 2r + 1 blocks each. For r
			// = 2 and p = 3 that covers indices 24 + 15 = 39 to 43.
			for (int p = 3; p < 6; p++)
				for (int r = 0; r < 5; r++)
					for (int i = 0; i < r * 2 + 1; i++)
						Assert.Equal(r >= 2, b.block[r * r * 6 + (r * 2 + 1) * p + i].collidable);
		}

		[Fact]
		public void ABlockTurnedIntoAnItemLeavesTheFieldAndTravels() {
			new soundObj(256, true);
			AppMain.rnd = new Random();
			blockObj b = new blockObj(0, 4, 0.5f, 0f, 11, -1, -1, 2, buffer);
			// The items are also set on AppMain, and turnItem is checked to have added one to
			// them.
			itemObj items = AppMain.items = new itemObj(0, b.length);
			int i = Array.FindIndex(b.block, x => x.collidable);
			int left = blockObj.remaining;
			b.turnItem(i, 1);
			Assert.False(b.block[i].collidable);
			Assert.Equal(left - 1, blockObj.remaining);
			Assert.Equal(1, itemObj.onscreen);
			float from = items.pos(0).Length();
			// Stepping with a far target and direction (1, 0) must move the item further from the
			// origin.
			items.update(new Vector2(1000, 1000), new Vector2(1, 0), buffer);
			Assert.True(items.pos(0).Length() > from);
		}

		/// <summary>
		/// Two triangles share an edge when exactly two of a's corners lie within 0.01 of some
		/// corner of b. One match is a touching corner, and three would be the same triangle.
		/// </summary>
		static bool Edge(blockObj.blockType a, blockObj.blockType b) {
			Vector2[] pa = { a.A.pos, a.B.pos, a.C.pos };
			Vector2[] pb = { b.A.pos, b.B.pos, b.C.pos };
			return pa.Count(p => pb.Any(q => p.Distance(q) < 0.01f)) == 2;
		}

		[Fact]
		public void PaintingABlockReachesTheBlocksThatShareAnEdgeWithIt() {
			Assert.NotNull(Session.Printed);	// AppMain.bat, as the game sets it up
			// 41 has its third edge on the ring outside, 40 on the ring inside
			foreach (int hit in new[] { 41, 40 })
			foreach (int side in new[] { 0, 1, 2 }) {
				blockObj b = new blockObj(0, 5, 0.01f, 0f, 11, 0, 0, 2, buffer);
				float[][] before = b.block.Select(x => new[] { x.A.color.red.target, x.B.color.red.target, x.C.color.red.target }).ToArray();
				b.paintBlocks(hit, b.block[hit].A.pos, side, 0, 10, 1, 1);
				List<int> painted = Enumerable.Range(0, b.length).Where(i => b.block[i].A.color.red.target != before[i][0]
					|| b.block[i].B.color.red.target != before[i][1] || b.block[i].C.color.red.target != before[i][2]).ToList();
				Assert.Contains(hit, painted);
				// Side 0 paints the hit block and two others, and sides 1 and 2 paint it and three
				// others. Every block painted besides the hit one must share an edge with it.
				Assert.Equal(side == 0 ? 3 : 4, painted.Count);
				Assert.All(painted.Where(i => i != hit), i => Assert.True(Edge(b.block[hit], b.block[i])));
			}
		}

		[Fact]
		public void AWallNodeNextToAnOpenOneBreaksAndRestoringRaisesTheNodesAround() {
			new soundObj(256, true);
			wallObj wall = new wallObj(0, 120, buffer);
			// Node 30 is opened first, so node 31 sits next to an open node while node 60 does
			// not. Both take the same three impacts.
			wall.nodes[30].alive = false;
			for (int i = 0; i < 3; i++) {
				wall.impact(0, 31, 1, 1);
				wall.impact(0, 60, 1, 1);
			}
			for (int i = 0; i < 100; i++)
				wall.update(buffer, new Random(), false);
			Assert.False(wall.nodes[31].alive);
			Assert.True(wall.nodes[60].alive);
			Assert.True(wall.broken);
			// alive maps a position to its node's index, or to -1 when that node is dead.
			Assert.Equal(-1, wall.alive(wall.nodes[31].pos));
			Assert.Equal(60, wall.alive(wall.nodes[60].pos));

			// Greens from 58 to 62 are zeroed so that restore's reach shows up. With 2 it raises
			// only 59 to 61, one node on each side of 60.
			for (int i = 58; i < 63; i++)
				wall.nodes[i].green.setTarget(0f);
			wall.restore(1, wall.nodes[60].pos, 2);
			foreach (int i in new[] { 59, 60, 61 })
				Assert.Equal(0.2f, wall.nodes[i].green.target, 4);
			Assert.Equal(0.1f, wall.nodes[60].blue.target, 4);
			Assert.Equal(0f, wall.nodes[58].green.target);
			Assert.Equal(0f, wall.nodes[62].green.target);
		}

		[Fact]
		public void APointInsideABlockGivesThatBlocksIndex() {
			foreach (float twist in new[] { 0f, 0.3f, 1f }) {
				blockObj b = new blockObj(0, 5, 0.6f, twist, 3, -1, -1, 2, buffer);
				for (int i = 0; i < b.length; i++) {
					// The weights 0.4, 0.35 and 0.25 sum to 1, so p lies strictly inside block i.
					Vector2 p = 0.4f * b.block[i].A.pos + 0.35f * b.block[i].B.pos + 0.25f * b.block[i].C.pos;
					Vector2 d = new Vector2(1, 0.5f);
					// the three directions of the field, as ballObj.checkCollision asks them
					Assert.Equal(i, new ballObj.collisionData(p, d, blockObj.axis60, -blockObj.alti60, blockObj.axis, blockObj.alti).getPosIndex(5, 0));
					Assert.Equal(i, new ballObj.collisionData(p, d, blockObj.axis0, blockObj.alti0, blockObj.axis, blockObj.alti).getPosIndex(5, 1));
					Assert.Equal(i, new ballObj.collisionData(p, d, -blockObj.axis120, blockObj.alti120, blockObj.axis, blockObj.alti).getPosIndex(5, 2));
				}
				// Five and a half altitudes out along alti0 is past the fifth ring, so no block is
				// found.
				Vector2 outside = blockObj.alti0 * (blockObj.alti * 5.5f);
				Assert.Equal(-1, new ballObj.collisionData(outside, new Vector2(1, 0), blockObj.axis0, blockObj.alti0, blockObj.axis, blockObj.alti).getPosIndex(5, 1));
			}
		}

		[Fact]
		public void ItemsAreAddedAndPurgedAndTheFurthestWithinReachIsChased() {
			new soundObj(256, true);
			itemObj items = new itemObj(0, 3);
			Assert.True(items.addItem(0, 0, new Vector2(50, 0), new Vector2(1, 0), 0f, 5f, 1));
			Assert.True(items.addItem(1, 1, new Vector2(0, 100), new Vector2(0, 1), 0f, 5f, 1));
			Assert.True(items.addItem(2, 2, new Vector2(200, 0), new Vector2(1, 0), 0f, 5f, 1));
			// The capacity is 3, so the fourth add is refused.
			Assert.False(items.addItem(3, 0, new Vector2(10, 0), new Vector2(1, 0), 0f, 5f, 1));
			Assert.Equal(3, itemObj.onscreen);
			// Index 1, at distance 100, is chosen over index 2 at 200. After it is purged, index 0
			// at 50 is chosen, and with no items left the result is -1.
			Assert.Equal(1, items.furthest());
			items.purge(1, buffer);
			Assert.Equal(2, itemObj.onscreen);
			Assert.Equal(0, items.furthest());
			items.purgeAll(buffer);
			Assert.Equal(0, itemObj.onscreen);
			Assert.Equal(-1, items.furthest());
		}
	}
}
