/*
 * Describes a key by id, function, state, name, code and description, plus an autoChange object
 * holding one DateTime per weekday.
 */
using System;
using ZKTrapper.CommonEnums;

namespace ZKTrapper.Model
{
    public class key
    {
        public int id
        { set; get; }
        public Enums.func func
        { set; get; }
        public string state
        { set; get; }
        public string name
        { set; get; }
        /// <summary>
        /// Despite the name this is a single autoChange object, null until assigned; its weekday
        /// values default to DateTime.MinValue.
        /// </summary>
        public autoChange autoChangeList
        { set; get; }
        public int stateCode
        { set; get; }
        public string description
        { set; get; }
        public bool aChange
        { set; get; }
    }
    public class autoChange
    {
        public DateTime Monday
        { set; get; }
        public DateTime Tuesday
        { set; get; }
        public DateTime Wednesday
        { set; get; }
        public DateTime Thursday
        { set; get; }
        public DateTime Friday
        { set; get; }
        public DateTime Saturday
        { set; get; }
        public DateTime Sunday
        { set; get; }
    }
}
