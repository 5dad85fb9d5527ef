/*
 * NUnit fixture that runs one set of checks against three wrapper kinds: DataSetWrapper,
 * VOTableWrapper and CSVWrapper. Each check takes the common DataWrapper type and covers reported
 * shape, cell reads, cell writes and adding a column. Read checks compare every cell with the
 * shared ten-row DataSet, so the VOTable and the messy.csv file must hold the same values. Tests
 * that change data build their own copies and leave the shared fixture state alone.
 */
using System;
using System.Data;
using net.taltaza.VOTable;

namespace net.taltaza.data{
  using NUnit.Framework;

  /// <summary>
  /// could add more tests in the future..., these are just meant to excerise the code
  /// </summary>
  [TestFixture]
  public class DataWrapperTests{

    /// <summary>
    /// Built once in fixture setup and shared by every test; the read tests use it as the expected
    /// values, so nothing may write to it.
    /// </summary>
    public DataSet ds;
    public VOTABLE vot;
    [TestFixtureSetUp]
    public void Init()
    {
      ds=MakeDataSet();
      // Derived from ds, so the VOTable tests also check the DataSet-to-VOTable conversion.
      vot = VOTableWrapper.Wrapper2VOTable(new DataSetWrapper(ds));
    }

    private DataSet MakeDataSet()
    {
      DataSet ds = new DataSet();
      ds.Tables.Add();
      ds.Tables[0].Columns.Add("number", typeof(int));
      ds.Tables[0].Columns.Add("word", typeof(String));
      DataRow dr;
      // Fills rows 0 to 9; for example, row 3 gets number 3 and word "CustName3". Properties
      // expects the row count of 10 and column count of 2 that this produces.
      for (int i=0;i<10;i++){
        dr=ds.Tables[0].NewRow();
        dr[0]=i;
        dr[1]="CustName"+i.ToString();
        ds.Tables[0].Rows.Add(dr);
      }
      return ds;
    }


    [Test]
    public void VOTableWrapperVariousProperties()
    {
      VOTableWrapper dw= new VOTableWrapper(vot);
      Properties(dw);
    }

    [Test]
    public void DataSetWrapperVariousProperties()
    {
      DataSetWrapper dw= new DataSetWrapper(ds);
      Properties(dw);
    }

    [Test]
    public void CSVWrapperVariousProperties()
    {
      CSVWrapper dw = getcsvw();
      Properties(dw);
    }


    private CSVWrapper getcsvw(){
        // The relative path is resolved against the working directory at test time.
        System.IO.Stream s
          = new System.IO.FileStream(@"../../testfiles/messy.csv",System.IO.FileMode.Open);
        CSVWrapper dw = CSVWrapper.Stream2CSVWrapper(s);
      s.Close();
      return dw;
    }

    private void Properties(DataWrapper dw)
    {
      // The same expectations hold for every wrapper, so each source must give one table with 10
      // rows and 2 columns, whose first column is an int named "number".
      Assert.AreEqual(dw.ActiveTable, 0);
      Assert.AreEqual(dw.TableCount, 1);
      Assert.AreEqual(dw.RowCount, 10);
      Assert.AreEqual(dw.ColCount, 2);
      Assert.AreEqual(dw.ColName(0), "number");
      Assert.AreEqual(dw.MSColType(0), typeof(int));
    }

    [Test]
    public void DataSetWrapperRead()
    {
      DataSetWrapper dsw = new DataSetWrapper(ds);
      DataWrapperRead(dsw);
    }


    [Test]
    public void VOTableWrapperRead()
    {
      VOTableWrapper votw = new VOTableWrapper(vot);
      DataWrapperRead(votw);
    }

    [Test]
    public void CSVWrapperRead()
    {
      DataWrapperRead(getcsvw());
    }



    private void DataWrapperRead(DataWrapper dw)
    {
      for (int r = 0; r < ds.Tables[0].Rows.Count; r++)
        for (int c = 0; c < ds.Tables[0].Columns.Count; c++)
        {
          // Cells are compared as strings, so an int 5 matches a value that reads back as "5",
          // whichever type the wrapper stores.
          Assert.IsTrue(ds.Tables[0].Rows[r][c].ToString().CompareTo(dw[r,c].ToString())==0);
        }
    }


    [Test]
    public void CSVWrapperWrite()
    {
      DataWrapperWrite(getcsvw());
    }


    [Test]
    public void DataSetWrapperWrite()
    {
      // A fresh DataSet, because the writes below would otherwise change the shared ds used by the
      // read tests.
      DataSet ds = MakeDataSet();
      DataSetWrapper dsw = new DataSetWrapper(ds);
      DataWrapperWrite(dsw);
    }


    [Test]
    public void VOTableWrapperWrite()
    {
      VOTABLE vot = VOTableUtil.DataSet2VOTable(MakeDataSet());
      VOTableWrapper votw = new VOTableWrapper(vot);
      DataWrapperWrite(votw);
    }

    private void DataWrapperWrite(DataWrapper dw){
      for (int row = 0; row < dw.RowCount; row++){
        // Overwrites both columns of every row first, then a separate loop reads them back, so all
        // the writes are done before any check.
        dw[row,0] = 0;
        dw[row,1] = "nothing";
      }

      for (int row = 0; row < dw.RowCount; row++){
        Assert.IsTrue(dw[row,0].ToString().CompareTo("0")==0);
        Assert.IsTrue(dw[row,1].ToString().CompareTo("nothing")==0);
      }
    }


    [Test]
    public void Wrapper2DataSet()
    {
      VOTABLE vot = VOTableUtil.DataSet2VOTable(ds);
      VOTableWrapper votw = new VOTableWrapper(vot);
      DataSet newds = DataSetWrapper.Wrapper2DataSet(votw);
      DataSetWrapper dsw = new DataSetWrapper(newds);
      DataWrapperRead(dsw);
    }

    [Test]
    public void Wrapper2VOTable()
    {
      DataSetWrapper dsw = new DataSetWrapper(ds);
      VOTABLE votable = VOTableWrapper.Wrapper2VOTable(dsw);
      VOTableWrapper votw = new VOTableWrapper(votable);
      DataWrapperRead(votw);
    }

    [Test]
    public void DataSetWrapperAddCol()
    {
      DataSet ds=MakeDataSet();
      DataSetWrapper d = new DataSetWrapper(ds);
      DataWrapperAddCol(d);
    }


    [Test]
    public void VOTableWrapperAddCol(){
      VOTABLE vot = VOTableUtil.DataSet2VOTable(MakeDataSet());
      VOTableWrapper votw = new VOTableWrapper(vot);
      DataWrapperAddCol(votw);
    }

    private void DataWrapperAddCol(DataWrapper dw)
    {
      string name = "test";
      Type type = typeof(Int32);
      // AddCol returns the new column's index, which the name, type and value checks below then
      // use.
      int i= dw.AddCol(name,type);
      Assert.AreEqual(name, dw.ColName(i));
      Assert.AreEqual(type, dw.MSColType(i));

      for (int j = 0; j< dw.RowCount; j++)
        dw[j,i] = j;

      for (int j = 0; j < dw.RowCount; j++)
        Assert.AreEqual(dw[j,i].ToString().CompareTo(j.ToString()), 0);
    }
  }
}
