/*
 * Turns a fixed, ordered table of colour triples into a matching array of WPF Color values that
 * callers read by index. Both tables are public static fields. rgb_table is filled by its field
 * initializer before the static constructor runs. The constructor then fills color_table once, at
 * the first access to either field, and color_table holds the result from then on. Because
 * color_table is built only once, assigning a new array to rgb_table or editing its entries later
 * does not change color_table. Callers can also overwrite color_table or its slots directly, and
 * every reader sees that change.
 */
using System.Windows.Media;
using Zenlelio.Micro.Controls.Util;

namespace Zenlelio.Micro.Controls.Util
{
    /// <summary>
    /// 光谱颜色表工具类；提供光值对应的rgb表以及由其生成的Color表
    /// </summary>
    public class SpectraTableTool
    {
        #region 数据变量定义

        /// <summary>
        /// 这个是光值和rgb的对应关系
        /// </summary>
        public static rgb_t[] rgb_table = new rgb_t[]{
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
	    new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),
		new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),
		new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),
		new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),
		new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),
		new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,1),new rgb_t(0,0,2),
		new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(0,0,2),
		new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(0,0,2),
		new rgb_t(0,0,2),new rgb_t(0,0,2),new rgb_t(1,0,2),new rgb_t(1,0,2),new rgb_t(1,0,2),
		new rgb_t(1,0,2),new rgb_t(1,0,2),new rgb_t(1,0,2),new rgb_t(1,0,2),new rgb_t(1,0,2),
		new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),
		new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),
		new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,3),new rgb_t(1,0,4),
		new rgb_t(1,0,4),new rgb_t(1,0,4),new rgb_t(1,0,4),new rgb_t(1,0,4),new rgb_t(1,0,4),
		new rgb_t(1,0,4),new rgb_t(1,0,4),new rgb_t(1,0,4),new rgb_t(1,0,4),new rgb_t(1,0,4),
		new rgb_t(1,0,5),new rgb_t(1,0,5),new rgb_t(2,0,5),new rgb_t(2,0,5),new rgb_t(2,0,5),
		new rgb_t(2,0,5),new rgb_t(2,0,5),new rgb_t(2,0,5),new rgb_t(2,0,5),new rgb_t(2,0,5),
		new rgb_t(2,0,6),new rgb_t(2,0,6),new rgb_t(2,0,6),new rgb_t(2,0,6),new rgb_t(2,0,6),
		new rgb_t(2,0,6),new rgb_t(2,0,6),new rgb_t(2,0,7),new rgb_t(2,0,7),new rgb_t(2,0,7),
		new rgb_t(2,0,7),new rgb_t(2,0,7),new rgb_t(3,0,7),new rgb_t(3,0,7),new rgb_t(3,0,8),
		new rgb_t(3,0,8),new rgb_t(3,0,8),new rgb_t(3,0,8),new rgb_t(3,0,8),new rgb_t(3,0,8),
		new rgb_t(3,0,9),new rgb_t(3,0,9),new rgb_t(3,0,9),new rgb_t(3,0,9),new rgb_t(3,0,9),
		new rgb_t(3,0,10),new rgb_t(3,0,10),new rgb_t(4,0,10),new rgb_t(4,0,10),new rgb_t(4,0,10),
		new rgb_t(4,0,11),new rgb_t(4,0,11),new rgb_t(4,0,11),new rgb_t(4,0,11),new rgb_t(4,0,11),
		new rgb_t(4,0,12),new rgb_t(4,0,12),new rgb_t(4,0,12),new rgb_t(5,0,12),new rgb_t(5,0,13),
		new rgb_t(5,0,13),new rgb_t(5,0,13),new rgb_t(5,0,13),new rgb_t(5,0,14),new rgb_t(5,0,14),
		new rgb_t(5,0,14),new rgb_t(5,0,15),new rgb_t(6,0,15),new rgb_t(6,0,15),new rgb_t(6,0,16),
		new rgb_t(6,0,16),new rgb_t(6,0,16),new rgb_t(6,0,17),new rgb_t(6,0,17),new rgb_t(6,0,17),
		new rgb_t(7,0,18),new rgb_t(7,0,18),new rgb_t(7,0,18),new rgb_t(7,0,19),new rgb_t(7,0,19),
		new rgb_t(7,0,19),new rgb_t(7,0,20),new rgb_t(8,0,20),new rgb_t(8,0,21),new rgb_t(8,0,21),
		new rgb_t(8,0,22),new rgb_t(8,0,22),new rgb_t(8,0,22),new rgb_t(9,0,23),new rgb_t(9,0,23),
		new rgb_t(9,0,24),new rgb_t(9,0,24),new rgb_t(9,0,25),new rgb_t(10,0,25),new rgb_t(10,0,26),
		new rgb_t(10,0,26),new rgb_t(10,0,27),new rgb_t(10,0,27),new rgb_t(11,0,28),new rgb_t(11,0,29),
		new rgb_t(11,0,29),new rgb_t(11,0,30),new rgb_t(11,0,30),new rgb_t(12,0,31),new rgb_t(12,0,32),
		new rgb_t(12,0,32),new rgb_t(12,0,33),new rgb_t(13,0,34),new rgb_t(13,0,34),new rgb_t(13,0,35),
		new rgb_t(14,0,36),new rgb_t(14,0,36),new rgb_t(14,0,37),new rgb_t(14,0,38),new rgb_t(15,0,39),
		new rgb_t(15,0,39),new rgb_t(15,0,40),new rgb_t(16,0,41),new rgb_t(16,0,42),new rgb_t(16,0,43),
		new rgb_t(17,0,44),new rgb_t(17,0,44),new rgb_t(17,0,45),new rgb_t(18,0,46),new rgb_t(18,0,47),
		new rgb_t(18,0,48),new rgb_t(19,0,49),new rgb_t(19,0,50),new rgb_t(20,0,51),new rgb_t(20,0,52),
		new rgb_t(20,0,53),new rgb_t(21,0,54),new rgb_t(21,0,56),new rgb_t(22,0,57),new rgb_t(22,0,58),
		new rgb_t(23,0,59),new rgb_t(23,0,60),new rgb_t(23,0,61),new rgb_t(24,0,63),new rgb_t(24,0,64),
		new rgb_t(25,0,65),new rgb_t(25,0,66),new rgb_t(26,0,68),new rgb_t(26,0,69),new rgb_t(27,0,70),
		new rgb_t(28,0,72),new rgb_t(28,0,73),new rgb_t(29,0,75),new rgb_t(29,0,76),new rgb_t(30,0,78),
		new rgb_t(30,0,79),new rgb_t(31,0,81),new rgb_t(32,0,83),new rgb_t(32,0,84),new rgb_t(33,0,86),
		new rgb_t(34,0,88),new rgb_t(34,0,90),new rgb_t(35,0,91),new rgb_t(35,0,93),new rgb_t(36,0,94),
		new rgb_t(37,0,96),new rgb_t(37,0,97),new rgb_t(38,0,100),new rgb_t(39,0,102),new rgb_t(40,0,104),
		new rgb_t(41,0,106),new rgb_t(42,0,109),new rgb_t(42,0,111),new rgb_t(43,0,113),new rgb_t(44,0,116),
		new rgb_t(45,0,118),new rgb_t(46,0,121),new rgb_t(47,0,123),new rgb_t(48,0,126),new rgb_t(49,0,129),
		new rgb_t(50,0,132),new rgb_t(51,0,136),new rgb_t(53,0,139),new rgb_t(54,0,143),new rgb_t(55,0,147),
		new rgb_t(57,0,151),new rgb_t(58,0,154),new rgb_t(59,0,158),new rgb_t(60,0,162),new rgb_t(62,0,166),
		new rgb_t(63,0,170),new rgb_t(64,0,174),new rgb_t(65,0,178),new rgb_t(67,0,182),new rgb_t(68,0,186),
		new rgb_t(69,0,190),new rgb_t(70,0,194),new rgb_t(71,0,199),new rgb_t(73,0,203),new rgb_t(74,0,208),
		new rgb_t(75,0,212),new rgb_t(76,0,217),new rgb_t(77,0,222),new rgb_t(78,0,226),new rgb_t(79,0,231),
		new rgb_t(80,0,236),new rgb_t(81,0,241),new rgb_t(82,0,247),new rgb_t(82,0,253),new rgb_t(82,0,255),
		new rgb_t(81,0,255),new rgb_t(80,0,255),new rgb_t(78,0,255),new rgb_t(76,0,255),new rgb_t(75,0,255),
		new rgb_t(73,0,255),new rgb_t(71,0,255),new rgb_t(69,0,255),new rgb_t(66,0,255),new rgb_t(63,0,255),
		new rgb_t(60,0,255),new rgb_t(57,0,255),new rgb_t(52,0,255),new rgb_t(47,0,255),new rgb_t(41,0,255),
		new rgb_t(32,0,255),new rgb_t(19,0,255),new rgb_t(0,29,255),new rgb_t(0,42,255),new rgb_t(0,52,255),
		new rgb_t(0,59,255),new rgb_t(0,65,255),new rgb_t(0,73,255),new rgb_t(0,80,255),new rgb_t(0,86,255),
		new rgb_t(0,92,255),new rgb_t(0,97,255),new rgb_t(0,105,255),new rgb_t(0,111,255),new rgb_t(0,117,255),
		new rgb_t(0,123,255),new rgb_t(0,128,255),new rgb_t(0,135,255),new rgb_t(0,142,255),new rgb_t(0,149,255),
		new rgb_t(0,155,255),new rgb_t(0,161,255),new rgb_t(0,168,255),new rgb_t(0,176,255),new rgb_t(0,183,255),
		new rgb_t(0,190,255),new rgb_t(0,196,255),new rgb_t(0,202,253),new rgb_t(0,207,249),new rgb_t(0,211,245),
		new rgb_t(0,215,242),new rgb_t(0,220,239),new rgb_t(0,224,235),new rgb_t(0,228,232),new rgb_t(0,233,228),
		new rgb_t(0,237,225),new rgb_t(0,241,222),new rgb_t(0,245,219),new rgb_t(0,249,216),new rgb_t(0,252,213),
		new rgb_t(0,255,209),new rgb_t(0,255,203),new rgb_t(0,255,197),new rgb_t(0,255,192),new rgb_t(0,255,187),
		new rgb_t(0,255,181),new rgb_t(0,255,176),new rgb_t(0,255,171),new rgb_t(0,255,167),new rgb_t(0,255,162),
		new rgb_t(0,255,157),new rgb_t(0,255,152),new rgb_t(0,255,149),new rgb_t(0,255,145),new rgb_t(0,255,141),
		new rgb_t(0,255,137),new rgb_t(0,255,133),new rgb_t(0,255,130),new rgb_t(0,255,126),new rgb_t(0,255,123),
		new rgb_t(0,255,119),new rgb_t(0,255,115),new rgb_t(0,255,112),new rgb_t(0,255,109),new rgb_t(0,255,105),
		new rgb_t(0,255,101),new rgb_t(0,255,96),new rgb_t(0,255,92),new rgb_t(0,255,87),new rgb_t(0,255,82),
		new rgb_t(0,255,75),new rgb_t(0,255,68),new rgb_t(0,255,61),new rgb_t(0,255,51),new rgb_t(0,255,37),
		new rgb_t(17,255,0),new rgb_t(42,255,0),new rgb_t(55,255,0),new rgb_t(65,255,0),new rgb_t(73,255,0),
		new rgb_t(80,255,0),new rgb_t(87,255,0),new rgb_t(93,255,0),new rgb_t(99,255,0),new rgb_t(104,255,0),
		new rgb_t(109,255,0),new rgb_t(114,255,0),new rgb_t(119,255,0),new rgb_t(124,255,0),new rgb_t(129,255,0),
		new rgb_t(133,255,0),new rgb_t(138,255,0),new rgb_t(143,255,0),new rgb_t(147,255,0),new rgb_t(152,255,0),
		new rgb_t(156,255,0),new rgb_t(161,255,0),new rgb_t(165,255,0),new rgb_t(170,255,0),new rgb_t(175,255,0),
		new rgb_t(179,255,0),new rgb_t(184,255,0),new rgb_t(189,255,0),new rgb_t(194,255,0),new rgb_t(199,255,0),
		new rgb_t(204,255,0),new rgb_t(209,255,0),new rgb_t(215,255,0),new rgb_t(220,255,0),new rgb_t(223,253,0),
		new rgb_t(227,250,0),new rgb_t(230,247,0),new rgb_t(233,244,0),new rgb_t(236,241,0),new rgb_t(239,238,0),
		new rgb_t(242,235,0),new rgb_t(245,232,0),new rgb_t(248,228,0),new rgb_t(250,225,0),new rgb_t(253,221,0),
		new rgb_t(255,217,0),new rgb_t(255,211,0),new rgb_t(255,206,0),new rgb_t(255,200,0),new rgb_t(255,194,0),
		new rgb_t(255,188,0),new rgb_t(255,183,0),new rgb_t(255,177,0),new rgb_t(255,172,0),new rgb_t(255,166,0),
		new rgb_t(255,161,0),new rgb_t(255,155,0),new rgb_t(255,150,0),new rgb_t(255,145,0),new rgb_t(255,139,0),
		new rgb_t(255,134,0),new rgb_t(255,128,0),new rgb_t(255,123,0),new rgb_t(255,118,0),new rgb_t(255,112,0),
		new rgb_t(255,106,0),new rgb_t(255,100,0),new rgb_t(255,95,0),new rgb_t(255,89,0),new rgb_t(255,83,0),
		new rgb_t(255,76,0),new rgb_t(255,68,0),new rgb_t(255,61,0),new rgb_t(255,53,0),new rgb_t(255,43,0),
		new rgb_t(255,27,0),new rgb_t(255,0,26),new rgb_t(255,0,39),new rgb_t(255,0,48),new rgb_t(255,0,55),
		new rgb_t(255,0,60),new rgb_t(255,0,65),new rgb_t(255,0,69),new rgb_t(255,0,72),new rgb_t(255,0,75),
		new rgb_t(255,0,78),new rgb_t(255,0,80),new rgb_t(255,0,82),new rgb_t(255,0,84),new rgb_t(255,0,86),
		new rgb_t(255,0,88),new rgb_t(255,0,90),new rgb_t(255,0,91),new rgb_t(255,0,92),new rgb_t(255,0,94),
		new rgb_t(255,0,95),new rgb_t(255,0,96),new rgb_t(255,0,97),new rgb_t(255,0,98),new rgb_t(255,0,99),
		new rgb_t(255,0,100),new rgb_t(254,0,100),new rgb_t(251,0,100),new rgb_t(249,0,100),new rgb_t(247,0,99),
		new rgb_t(245,0,99),new rgb_t(243,0,99),new rgb_t(241,0,98),new rgb_t(239,0,98),new rgb_t(236,0,98),
		new rgb_t(234,0,97),new rgb_t(232,0,97),new rgb_t(230,0,96),new rgb_t(228,0,95),new rgb_t(226,0,95),
		new rgb_t(223,0,94),new rgb_t(221,0,94),new rgb_t(219,0,93),new rgb_t(217,0,92),new rgb_t(215,0,91),
		new rgb_t(212,0,91),new rgb_t(210,0,90),new rgb_t(208,0,89),new rgb_t(206,0,88),new rgb_t(204,0,87),
		new rgb_t(201,0,87),new rgb_t(199,0,86),new rgb_t(197,0,85),new rgb_t(195,0,84),new rgb_t(192,0,83),
		new rgb_t(190,0,82),new rgb_t(188,0,81),new rgb_t(186,0,81),new rgb_t(184,0,80),new rgb_t(182,0,79),
		new rgb_t(180,0,78),new rgb_t(178,0,77),new rgb_t(176,0,77),new rgb_t(174,0,76),new rgb_t(172,0,75),
		new rgb_t(170,0,74),new rgb_t(169,0,74),new rgb_t(167,0,73),new rgb_t(165,0,72),new rgb_t(163,0,71),
		new rgb_t(161,0,70),new rgb_t(159,0,70),new rgb_t(157,0,69),new rgb_t(155,0,68),new rgb_t(153,0,67),
		new rgb_t(151,0,66),new rgb_t(149,0,65),new rgb_t(147,0,65),new rgb_t(145,0,64),new rgb_t(143,0,63),
		new rgb_t(142,0,62),new rgb_t(140,0,61),new rgb_t(138,0,61),new rgb_t(137,0,60),new rgb_t(135,0,59),
		new rgb_t(134,0,59),new rgb_t(132,0,58),new rgb_t(131,0,57),new rgb_t(129,0,57),new rgb_t(128,0,56),
		new rgb_t(126,0,55),new rgb_t(125,0,55),new rgb_t(123,0,54),new rgb_t(122,0,54),new rgb_t(121,0,53),
		new rgb_t(119,0,52),new rgb_t(118,0,52),new rgb_t(116,0,51),new rgb_t(115,0,51),new rgb_t(114,0,50),
		new rgb_t(112,0,49),new rgb_t(111,0,49),new rgb_t(110,0,48),new rgb_t(108,0,48),new rgb_t(107,0,47),
		new rgb_t(106,0,46),new rgb_t(105,0,46),new rgb_t(103,0,45),new rgb_t(102,0,45),new rgb_t(101,0,44),
		new rgb_t(100,0,44),new rgb_t(99,0,43),new rgb_t(97,0,43),new rgb_t(96,0,42),new rgb_t(95,0,42),
		new rgb_t(94,0,41),new rgb_t(93,0,41),new rgb_t(92,0,40),new rgb_t(91,0,40),new rgb_t(89,0,39),
		new rgb_t(88,0,39),new rgb_t(87,0,38),new rgb_t(86,0,38),new rgb_t(85,0,37),new rgb_t(84,0,37),
		new rgb_t(83,0,36),new rgb_t(82,0,36),new rgb_t(81,0,35),new rgb_t(80,0,35),new rgb_t(79,0,35),
		new rgb_t(78,0,34),new rgb_t(77,0,34),new rgb_t(76,0,33),new rgb_t(75,0,33),new rgb_t(74,0,32),
		new rgb_t(73,0,32),new rgb_t(72,0,32),new rgb_t(71,0,31),new rgb_t(71,0,31),new rgb_t(70,0,31),
		new rgb_t(69,0,30),new rgb_t(68,0,30),new rgb_t(67,0,29),new rgb_t(66,0,29),new rgb_t(66,0,29),
		new rgb_t(65,0,28),new rgb_t(64,0,28),new rgb_t(63,0,28),new rgb_t(63,0,27),new rgb_t(62,0,27),
		new rgb_t(61,0,27),new rgb_t(60,0,26),new rgb_t(60,0,26),new rgb_t(59,0,26),new rgb_t(58,0,25),
		new rgb_t(58,0,25),new rgb_t(57,0,25),new rgb_t(56,0,25),new rgb_t(56,0,24),new rgb_t(55,0,24),
		new rgb_t(54,0,24),new rgb_t(54,0,23),new rgb_t(53,0,23),new rgb_t(52,0,23),new rgb_t(52,0,23),
		new rgb_t(51,0,22),new rgb_t(51,0,22),new rgb_t(50,0,22),new rgb_t(49,0,22),new rgb_t(49,0,21),
		new rgb_t(48,0,21),new rgb_t(48,0,21),new rgb_t(47,0,21),new rgb_t(47,0,20),new rgb_t(46,0,20),
		new rgb_t(45,0,20),new rgb_t(45,0,20),new rgb_t(44,0,19),new rgb_t(44,0,19),new rgb_t(43,0,19),
		new rgb_t(43,0,19),new rgb_t(42,0,18),new rgb_t(42,0,18),new rgb_t(41,0,18),new rgb_t(41,0,18),
		new rgb_t(40,0,18),new rgb_t(40,0,17),new rgb_t(39,0,17),new rgb_t(39,0,17),new rgb_t(38,0,17),
		new rgb_t(38,0,16),new rgb_t(38,0,16),new rgb_t(37,0,16),new rgb_t(37,0,16),new rgb_t(36,0,16),
		new rgb_t(36,0,16),new rgb_t(35,0,15),new rgb_t(35,0,15),new rgb_t(34,0,15),new rgb_t(34,0,15),
		new rgb_t(34,0,15),new rgb_t(33,0,14),new rgb_t(33,0,14),new rgb_t(32,0,14),new rgb_t(32,0,14),
		new rgb_t(32,0,14),new rgb_t(31,0,14),new rgb_t(31,0,13),new rgb_t(31,0,13),new rgb_t(30,0,13),
		new rgb_t(30,0,13),new rgb_t(30,0,13),new rgb_t(29,0,13),new rgb_t(29,0,12),new rgb_t(28,0,12),
		new rgb_t(28,0,12),new rgb_t(28,0,12),new rgb_t(27,0,12),new rgb_t(27,0,12),new rgb_t(27,0,12),
		new rgb_t(26,0,11),new rgb_t(26,0,11),new rgb_t(26,0,11),new rgb_t(26,0,11),new rgb_t(25,0,11),
		new rgb_t(25,0,11),new rgb_t(25,0,11),new rgb_t(24,0,10),new rgb_t(24,0,10),new rgb_t(24,0,10),
		new rgb_t(23,0,10),new rgb_t(23,0,10),new rgb_t(23,0,10),new rgb_t(23,0,10),new rgb_t(22,0,10),
		new rgb_t(22,0,9),new rgb_t(22,0,9),new rgb_t(22,0,9),new rgb_t(21,0,9),new rgb_t(21,0,9),
		new rgb_t(21,0,9),new rgb_t(21,0,9),new rgb_t(20,0,9),new rgb_t(20,0,9),new rgb_t(20,0,8),
		new rgb_t(20,0,8),new rgb_t(19,0,8),new rgb_t(19,0,8),new rgb_t(19,0,8),new rgb_t(19,0,8),
		new rgb_t(18,0,8),new rgb_t(18,0,8),new rgb_t(18,0,8),new rgb_t(18,0,8),new rgb_t(18,0,7),
		new rgb_t(17,0,7),new rgb_t(17,0,7),new rgb_t(17,0,7),new rgb_t(17,0,7),new rgb_t(17,0,7),
		new rgb_t(16,0,7),new rgb_t(16,0,7),new rgb_t(16,0,7),new rgb_t(16,0,7),new rgb_t(16,0,7),
		new rgb_t(15,0,7),new rgb_t(15,0,6),new rgb_t(15,0,6),new rgb_t(15,0,6),new rgb_t(15,0,6),
		new rgb_t(14,0,6),new rgb_t(14,0,6),new rgb_t(14,0,6),new rgb_t(14,0,6),new rgb_t(14,0,6),
		new rgb_t(14,0,6),new rgb_t(13,0,6),new rgb_t(13,0,6),new rgb_t(13,0,6),new rgb_t(13,0,5),
		new rgb_t(13,0,5),new rgb_t(13,0,5),new rgb_t(12,0,5),new rgb_t(12,0,5),new rgb_t(12,0,5),
		new rgb_t(12,0,5),new rgb_t(12,0,5),new rgb_t(12,0,5),new rgb_t(12,0,5),new rgb_t(11,0,5),
		new rgb_t(11,0,5),new rgb_t(11,0,5),new rgb_t(11,0,5),new rgb_t(11,0,5),new rgb_t(11,0,4),
		new rgb_t(11,0,4),new rgb_t(11,0,4),new rgb_t(10,0,4),new rgb_t(10,0,4),new rgb_t(10,0,4),
		new rgb_t(10,0,4),new rgb_t(10,0,4),new rgb_t(10,0,4),new rgb_t(10,0,4),new rgb_t(10,0,4),
		new rgb_t(9,0,4),new rgb_t(9,0,4),new rgb_t(9,0,4),new rgb_t(9,0,4),new rgb_t(9,0,4),
		new rgb_t(9,0,4),new rgb_t(9,0,4),new rgb_t(9,0,4),new rgb_t(9,0,3),new rgb_t(8,0,3),
		new rgb_t(8,0,3),new rgb_t(8,0,3),new rgb_t(8,0,3),new rgb_t(8,0,3),new rgb_t(8,0,3),
		new rgb_t(8,0,3),new rgb_t(8,0,3),new rgb_t(8,0,3),new rgb_t(8,0,3),new rgb_t(7,0,3),
		new rgb_t(7,0,3),new rgb_t(7,0,3),new rgb_t(7,0,3),new rgb_t(7,0,3),new rgb_t(7,0,3),
		new rgb_t(7,0,3),new rgb_t(7,0,3),new rgb_t(7,0,3),new rgb_t(7,0,3),new rgb_t(7,0,3),
		new rgb_t(6,0,3),new rgb_t(6,0,3),new rgb_t(6,0,2),new rgb_t(6,0,2),new rgb_t(6,0,2),
		new rgb_t(6,0,2),new rgb_t(6,0,2),new rgb_t(6,0,2),new rgb_t(6,0,2),new rgb_t(6,0,2),
		new rgb_t(6,0,2),new rgb_t(6,0,2),new rgb_t(6,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),
		new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),
		new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),
		new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(5,0,2),new rgb_t(4,0,2),new rgb_t(4,0,2),
		new rgb_t(4,0,2),new rgb_t(4,0,2),new rgb_t(4,0,2),new rgb_t(4,0,2),new rgb_t(4,0,2),
		new rgb_t(4,0,2),new rgb_t(4,0,2),new rgb_t(4,0,1),new rgb_t(4,0,1),new rgb_t(4,0,1),
		new rgb_t(4,0,1),new rgb_t(4,0,1),new rgb_t(4,0,1),new rgb_t(4,0,1),new rgb_t(4,0,1),
		new rgb_t(4,0,1),new rgb_t(4,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),
		new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),
		new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),
		new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),
		new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(3,0,1),
		new rgb_t(3,0,1),new rgb_t(3,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),
		new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),
		new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),
		new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),
		new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,1),
		new rgb_t(2,0,1),new rgb_t(2,0,1),new rgb_t(2,0,0),new rgb_t(2,0,0),new rgb_t(2,0,0),
		new rgb_t(2,0,0),new rgb_t(2,0,0),new rgb_t(2,0,0),new rgb_t(2,0,0),new rgb_t(2,0,0),
		new rgb_t(2,0,0),new rgb_t(2,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(1,0,0),
		new rgb_t(1,0,0),new rgb_t(1,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),
		new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0),new rgb_t(0,0,0)};

        /**
         * 用来生成色温颜色
         */
        public static Color[] color_table = null;
        #endregion

        /// <summary>
        /// The runtime runs this static constructor at most once, just before the first access to
        /// rgb_table or color_table. The field initializers run before its body, so rgb_table is
        /// already filled when the loop reads it, and color_table is set to null and then replaced
        /// here. Code that reads color_table therefore never sees the null value unless it assigns
        /// null itself. If this body throws, the runtime reports a TypeInitializationException on
        /// that access and on every later access to the type's static members, and the tables are
        /// never built.
        /// </summary>
        static SpectraTableTool()
        {
            // The spectra controls look up wavelengths 101 to 1199 nm at index wavelength - 100,
            // so color_table has 1100 entries. rgb_table holds fewer; the loop reads only the
            // entries it holds, and the slots past its end are black, as the table ends in black.
            // The table runs from black through violet, blue, green, yellow and red and back to
            // black, so any code that picks an entry by position relies on exactly this order.
            long sum = 1100;
            // A newly allocated Color array starts with every slot all zero, which includes alpha
            // 0, so it would be transparent black. The loop below writes every index from 0 up to
            // sum minus 1, so no slot keeps that default. A caller that reads color_table only
            // ever gets colours made by Color.FromRgb. Changing sum changes both the array length
            // and the number of loop passes, because both use the same value.
            color_table = new Color[sum];
            // The int index is widened to long for the comparison with sum.
            for (int i = 0; i < sum; i++)
            {
                // Color.FromRgb sets alpha to 255, so every entry is opaque, including the black
                // padding. For example, index 0 holds (0,0,0) and becomes opaque black, and an
                // entry of (0,0,1) becomes A=255, R=0, G=0, B=1. The three fields of each rgb_t
                // are passed in order as the red, green and blue arguments. The Length check
                // handles a table shorter than sum by using opaque black for the missing slots
                // instead of reading past the end. If rgb_table holds more entries than sum, the
                // loop never reaches the entries from index sum onward, so they have no effect on
                // color_table.
                color_table[i] = i < rgb_table.Length ? Color.FromRgb(rgb_table[i].r, rgb_table[i].g, rgb_table[i].b) : Color.FromRgb(0, 0, 0);
            }
        }
    }
}
