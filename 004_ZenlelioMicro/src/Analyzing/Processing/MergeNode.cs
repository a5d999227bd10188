using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Represents a node of interacting particles regions.
    /// </summary>
    /// <remarks>
    /// Definitions:
    ///  - Nodes are a set of directly interacting particle regions
    ///  - Links are weak indirect connections of minor extent between particles
    ///  - Islands are set of nodes and links which interact together.
    /// Example: Consider a ribbon-like structure containing small holes in the splittable by off-sets seeding process. 
    /// All of those regions will form a node. On the other hand, neighbouring circular rings
    /// will form separate objects. However, if two particles objects directly touch each other,
    /// we will call such
    /// a relationship a node as well but here containing only two tiles). Therefore, we will
    /// have to split the links to build these ribbon grid objects together - this is
    /// using links. On the other hand, touching circles which form two independent objects are connected
    /// via nodes (Example 1 ribbon as a highly connected node and two nodes are splitted via one link).
    /// In the next example (Processing_Testset_Multitiles_DirectConnection8.bmp) we cannot split into several
    /// objects, as this will generate a kind of a loop which is impossible to split.
    /// 
    /// 
    /// Examples in nodes-index notation from Processing_Testset_Multitiles_DirectConnection8.bmp
    /// 
    /// As either the tile number, the region numbers, their positions or the file itself my change (2080 tile size, 2097x2097, 512x512 image)
    /// we use the tilenumber at its initial position of at least 30 px inside the tile area. As usual does not allow us to directly
    /// interact between tiles, those values will allow a more stable definition of a node and the regions it contains.
    /// 
    /// Example 1: (Zero Boundary) 2080 with tile size 
    ///  The analyzable region extends over 4 tiles:
    ///                [2] n:3, n=2, n=5  [3] n=4
    ///                [0] n:0            [1] n=1
    ///                   
    ///    The objects can be described by nodes and its links. A node is given if a particle object is intersecting with another by contour
    ///    links. If intersection is given by chord links, those are ignored. Therefore:
    ///    
    ///    Node-Path             links
    ///    [0] 0 - 1 - 2         [0]0 : [1]  [1]1 : [0]0 ,[2]2 ,[3]3 ,[4]4    
    ///    [2] 3 - 2 - 5         [2]2 : [0]2 ,[1]3 ,[3]4 ,[4]5  [3]4 : [1] 2 ,[2]3 
    ///    [3] 1 - 4             [4]5 : [2]2  
    ///    
    ///    A node is defind by a set of at least one particle intersecting or splittable. From this definition, we will not be able to
    ///    use a node generation for objects occurring similar to a tree-branches splittable by offset seeding.
    ///    
    ///     
    ///    Example 2: (Edge Boundary) Particle No. 820718 with tile size 2080
    ///                  [2] n:3, n=2, n=5  [3] n=4
    ///                  [0] n:0            [1] n=1, n = 2, n =5 incomplete
    ///                  
    ///     The objects can be described by nodes and its links. A node is given if a particle object is intersecting with another by contour
    ///     links. If intersection is given by chord links, those are ignored. Therefore:   
    ///         
    ///     Node-Path   
    ///     [0] 0 - 1 - 2         [0]0 : [1]  [1]1 : [0]0 ,[2]3    
    ///     [2] 3 - 2             [2]3 : [1]3 
    ///     [3] - 4               [4]5 : [1] 2 
    ///     
    /// </remarks>
    internal class MergeNode : List<int> // Bereits vorhandene tile indexen als Int
    {
    }


}
