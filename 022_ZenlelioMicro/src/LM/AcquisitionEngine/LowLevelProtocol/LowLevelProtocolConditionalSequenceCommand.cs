/*
 * A command that chooses between two sequences by a condition. TakeHighLevelProtocolCondition
 * turns a high-level condition tree into low-level conditions through the recursive
 * CreateCondition: boolean operators become LowLevelProtocolConditionMultiple nodes and comparison
 * operators become LowLevelProtocolConditionSimple leaves. Saving writes the condition and
 * whichever of the two sequences are set as child elements.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Components.RTServer;
  using Zenlelio.Micro.Processing;
  using System;
  using System.Linq;

  public class LowLevelProtocolConditionalSequenceCommand : LowLevelProtocolCommand
  {
    public LowLevelProtocolConditionalSequenceCommand() : this(string.Empty, "") 
    {
    }

    public LowLevelProtocolConditionalSequenceCommand(string owner = "", string name = "")
      : base(owner, name)
    {
    }

    public LowLevelProtocolConditionBase Condition { get; set; }
    public LowLevelProtocolSequence JumpNotZeroSequence { get; set; }
    public LowLevelProtocolSequence JumpZeroSequence { get; set; }

    public override void Reset()
    {
      base.Reset();

      this.Condition = null;
      this.JumpNotZeroSequence = null;
      this.JumpZeroSequence = null;
    }

    public bool TakeHighLevelProtocolCondition(HighLevelProtocolCondition condition)
    {
      // The conversion yields either a full tree or null; on null the current Condition is left
      // unchanged and false is returned.
      LowLevelProtocolConditionBase newCondition = this.CreateCondition(condition);
      if (newCondition != null)
      {
        this.Condition = newCondition;
        return true;
      }
      return false;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      if (this.Condition != null)
      {
        // The condition is nested one level deeper: a Condition element holding a child named by
        // the condition's GetSerializeName.
        st.AddElement("Condition").SaveAddElementData(this.Condition.GetSerializeName(), this.Condition);
      }

      // Each sequence is optional, and a null one writes no element; the zero branch is written
      // before the not-zero branch.
      if (this.JumpZeroSequence != null)
      {
        IXStorage jumpZeroSequenceNode = st.AddElement("JumpZeroSequence");
        DataContainerElement.SerializeObject(jumpZeroSequenceNode, this.JumpZeroSequence);
      }

      if (this.JumpNotZeroSequence != null)
      {
        IXStorage jumpNotZeroSequenceNode = st.AddElement("JumpNotZeroSequence");
        DataContainerElement.SerializeObject(jumpNotZeroSequenceNode, this.JumpNotZeroSequence);
      }
    }

    private LowLevelProtocolConditionBase CreateCondition(HighLevelProtocolCondition condition)
    {
      // Dispatch uses the name from GetName, compared ignoring case; the cast below must agree
      // with it, and if it does not, the method returns null without logging.
      if (string.Equals(condition.GetName(), "BooleanOperator", StringComparison.OrdinalIgnoreCase))
      {
        LowLevelProtocolConditionMultiple multipleCondition = null;

        HighLevelProtocolBooleanOperator highLevelProtocolBooleanOperator = condition as HighLevelProtocolBooleanOperator;
        if (highLevelProtocolBooleanOperator != null)
        {
          // No operands cannot form a condition, so the result is null.
          if (highLevelProtocolBooleanOperator.Operands.Count < 1)
          {
            this.Log.Error("CreateCondition(): HighLevelProtocolBooleanOperator with 0 Operators found!");
            return multipleCondition;
          }
          // A single operand needs no AND or OR, so the operator is dropped and that operand is
          // converted on its own. Example: Or(x == 2) becomes just a simple EqualTo condition on
          // x.
          if (highLevelProtocolBooleanOperator.Operands.Count < 2)
          {
            this.Log.Warn("CreateCondition(): HighLevelProtocolBooleanOperator with only 1 Operators found!");
            return this.CreateCondition(highLevelProtocolBooleanOperator.Operands[0]);
          }

          // Only And and Or map to low-level logical operators; any other operator leaves the
          // result null.
          switch (highLevelProtocolBooleanOperator.BooleanOoperator)
          {
            case HighLevelProtocolBooleanOperator.Operator.And:
              multipleCondition = new LowLevelProtocolConditionMultiple();
              multipleCondition.LogicalOperator = LowLevelProtocolConditionMultiple.LogicalOperators.LogicalAND;
              break;
            case HighLevelProtocolBooleanOperator.Operator.Or:
              multipleCondition = new LowLevelProtocolConditionMultiple();
              multipleCondition.LogicalOperator = LowLevelProtocolConditionMultiple.LogicalOperators.LogicalOR;
              break;
            default:
              this.Log.Error("CreateCondition(): HighLevelProtocolBooleanOperator Operator type '" + highLevelProtocolBooleanOperator.BooleanOoperator.ToString() + "' is not supported!");
              break;
          }
          if (multipleCondition != null)
          {
            LowLevelProtocolConditionBase subCondition;
            // Operands are converted in order and recursively, and a single failure discards the
            // whole node, so a partly built condition is never returned. Example: And(a > 3, Or(b
            // <= 1)) yields an AND node holding GreaterThan on a and LessThanOrEqualTo on b, with
            // the one-operand Or collapsed.
            foreach (HighLevelProtocolCondition subHighLevelCondition in highLevelProtocolBooleanOperator.Operands)
            {
              subCondition = this.CreateCondition(subHighLevelCondition);
              if (subCondition != null)
              {
                multipleCondition.Conditions.Add(subCondition);
              }
              else
              {
                this.Log.Error("CreateCondition(): failed to create sub condition!");
                multipleCondition = null;
                break;
              }
            }
          }
        }
        return multipleCondition;

      }
      else if (string.Equals(condition.GetName(), "Operator", StringComparison.OrdinalIgnoreCase))
      {
        LowLevelProtocolConditionSimple simpleCondition = null;

        HighLevelProtocolOperator highLevelProtocolOperator = condition as HighLevelProtocolOperator;
        if (highLevelProtocolOperator != null)
        {
          // Each operator type maps to one comparator with the same key and value; NotEqualTo is
          // never produced here, and an unlisted type yields null.
          switch (highLevelProtocolOperator.Operator)
          {
            case HighLevelProtocolOperator.OperatorType.IsGreater:
              simpleCondition = new LowLevelProtocolConditionSimple(highLevelProtocolOperator.Key, LowLevelProtocolConditionBase.Comparators.GreaterThan, highLevelProtocolOperator.Value);
              break;
            case HighLevelProtocolOperator.OperatorType.IsGreaterEqual:
              simpleCondition = new LowLevelProtocolConditionSimple(highLevelProtocolOperator.Key, LowLevelProtocolConditionBase.Comparators.GreaterThanOrEqualTo, highLevelProtocolOperator.Value);
              break;
            case HighLevelProtocolOperator.OperatorType.IsEqual:
              simpleCondition = new LowLevelProtocolConditionSimple(highLevelProtocolOperator.Key, LowLevelProtocolConditionBase.Comparators.EqualTo, highLevelProtocolOperator.Value);
              break;
            case HighLevelProtocolOperator.OperatorType.IsLess:
              simpleCondition = new LowLevelProtocolConditionSimple(highLevelProtocolOperator.Key, LowLevelProtocolConditionBase.Comparators.LessThan, highLevelProtocolOperator.Value);
              break;
            case HighLevelProtocolOperator.OperatorType.IsLessEqual:
              simpleCondition = new LowLevelProtocolConditionSimple(highLevelProtocolOperator.Key, LowLevelProtocolConditionBase.Comparators.LessThanOrEqualTo, highLevelProtocolOperator.Value);
              break;
            case HighLevelProtocolOperator.OperatorType.IsMultiple:
              simpleCondition = new LowLevelProtocolConditionSimple(highLevelProtocolOperator.Key, LowLevelProtocolConditionBase.Comparators.IsMultiple, highLevelProtocolOperator.Value);
              break;
            default:
              this.Log.Error("CreateCondition(): HighLevelProtocolOperator Operator type '" + highLevelProtocolOperator.Operator.ToString() + "' is not supported!");
              break;
          }
        }
        return simpleCondition;
      }

      // Condition names other than BooleanOperator and Operator are not converted.
      this.Log.Error("TakeHighLevelProtocolCondition(): unknown HighLevelProtocolCondition type '" + condition.GetName() + "'!");
      return null;
    }

  }
}
